// Stands in for the Android SDK (Mono.Android): Android.Util. Log lines go to standard error, as
// logcat would be beside the screen.
using System;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2
    }

    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}
