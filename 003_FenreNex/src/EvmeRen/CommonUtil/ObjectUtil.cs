/*
 * Copies each public writable property value from one object onto another through reflection;
 * reference-typed values end up shared between the two objects, not cloned.
 */
using System.Reflection;

namespace EvmeRen.CommonUtil
{
    public class ObjectUtil
    {
        public static void Update<T>(T source, T target)
            where T : new()
        {
            var type = typeof(T);
            PropertyInfo[] infos = type.GetProperties();
            foreach (var info in infos)
            {
                if (info.CanWrite)
                    type.GetProperty(info.Name).SetValue(target, info.GetValue(source, null), null);
            }
        }
    }
}
