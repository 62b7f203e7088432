// Stands in for the Android SDK (Mono.Android): Android.Widget. Only what 002_ValsaToDroid calls; a
// toast that is shown is printed on standard output.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class TextView : View
    {
        public string Text { get; internal set; }

        public void SetTextColor(Color color)
        {
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }
    }

    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
            var view = new ViewGroup();
            view.AddView(new TextView { Text = text });
            View = view;
        }

        public View View { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("[toast] " + text);
        }
    }
}
