// Stand-in for the Android API: Android.Util.Log, printing "D/TAG: text" lines (V, D, I, W, E, and A
// for Wtf) to standard output.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Verbose(string tag, string msg) => print('V', tag, msg);

        public static int Debug(string tag, string msg) => print('D', tag, msg);

        public static int Info(string tag, string msg) => print('I', tag, msg);

        public static int Warn(string tag, string msg) => print('W', tag, msg);

        public static int Error(string tag, string msg) => print('E', tag, msg);

        public static int Wtf(string tag, string msg) => print('A', tag, msg);

        static int print(char level, string tag, string msg)
        {
            var line = level + "/" + tag + ": " + msg;
            Console.WriteLine(line);
            return line.Length;
        }
    }
}
