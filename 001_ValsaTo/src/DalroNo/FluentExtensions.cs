using System;
using Xamarin.Forms;

namespace DalroNo
{
    /// <summary>
    /// Chaining helpers for building views in code.
    /// </summary>
    public static class FluentExtensions
    {
        /// <summary>
        /// Adds child to sl and returns sl.
        /// </summary>
        public static StackLayout Add(this StackLayout sl, View child)
        {
            sl.Children.Add(child);
            return sl;
        }

        /// <summary>
        /// The same as Add.
        /// </summary>
        public static StackLayout LayChild(this StackLayout sl, View child)
        {
            sl.Children.Add(child);
            return sl;
        }

        /// <summary>
        /// Runs f on obj inside an expression and gives back its result.
        /// </summary>
        public static T Invoke<T>(this T obj, Func<T, T> f) where T : View
        {
            return f(obj);
        }

        /// <summary>
        /// The theme colour colorKey and the size code fontSize on lb, as CreatorClass.CreatorLabel
        /// sets them; the layout is left as it is.
        /// </summary>
        public static Label SetStyleResourceDefault(this Label lb, string colorKey, string fontSize)
        {
            return CreatorClass.CreatorLabel(lb, null, colorKey, fontSize);
        }
    }
}
