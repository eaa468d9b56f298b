// Stand-in for Unity's Debug (Unity is the host engine and is not rebuilt here): errors go to
// standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogErrorFormat(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }
}
