// Stands in for the Android SDK (Mono.Android): Android.Util. Log lines go to standard error, as
// logcat would be beside the screen.
using System;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2
    }

    // The display of the phone that the host plays: 1080x1920 pixels (360x640 dp) at density 3, 480 dpi.
    public class DisplayMetrics
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 3f;
        public float Xdpi { get; } = 480f;
        public float Ydpi { get; } = 480f;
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
