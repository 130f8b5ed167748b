/*
 * Prints the current call stack to the console, one line per frame, giving the declaring type and
 * method name.
 */
using System;
using System.Diagnostics;

namespace EvmeRen.Util
{
    public static class DebugUtil
    {
        /// <summary>
        /// 콜스텍 출력
        /// </summary>
        /// <param name="maxLevels">최대 출력 계층 수</param>
        public static void PrintCallStack(int maxLevels = 0)
        {
            var st = new StackTrace();
            var sf = st.GetFrames();
            // Starts at 1 to skip PrintCallStack's own frame; with maxLevels 3, frames 1 to 3
            // print, and 0 prints them all.
            for (int i = 1; i < sf.Length; i++)
            {
                var mb = sf[i].GetMethod();
                Console.WriteLine($"[CALL STACK][{i}]: {mb.DeclaringType.FullName}.{mb.Name}");

                if (maxLevels > 0)
                {
                    if (i == maxLevels) return;
                }
            }
        }
    }
}
