using System.Reflection;

namespace EvmeRen.CommonUtil
{
    internal class ObjectUtil
    {
        internal static void Update<T>(T source, T target)
            where T : new()
        {
            var type = typeof(T);
            PropertyInfo[] infos = type.GetProperties();
            foreach (var info in infos)
            {
                type.GetProperty(info.Name).SetValue(target, info.GetValue(source, null), null);
            }
        }
    }
}
