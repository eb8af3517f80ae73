// Stand-in for the phone: plays Android's part in starting the app and reads device commands.
using System;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
