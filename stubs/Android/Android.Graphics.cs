// Stands in for the Android SDK (Mono.Android): Android.Graphics and Android.Graphics.Drawables.
// Only what 002_ValsaToDroid calls; nothing is drawn.
using System;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>
    /// Graphics calls are accepted and dropped; ParseColor takes only hex, so a color name such as
    /// "red", which Android parses, throws FormatException here.
    /// </summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        public static Color AntiqueWhite => new Color(unchecked((int)0xFFFAEBD7));

        // "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            uint value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            if (colorString.Length == 7)
                value |= 0xFF000000;
            else if (colorString.Length != 9)
                throw new ArgumentException("Unknown color");
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color.argb;
    }

    public class Bitmap
    {
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return new Bitmap();
        }
    }

    public class ColorFilter
    {
    }

    public class PorterDuff
    {
        public enum Mode
        {
            Multiply = 13
        }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
        public void SetColorFilter(ColorFilter colorFilter)
        {
        }
    }
}
