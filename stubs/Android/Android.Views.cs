// Stands in for the Android SDK (Mono.Android): Android.Views. Only what 002_ValsaToDroid calls;
// styling is accepted and not drawn.
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View
    {
        public Drawable Background { get; } = new Drawable();

        public void SetBackgroundColor(Color color)
        {
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        internal void AddView(View child)
        {
            children.Add(child);
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return children[index];
        }
    }
}
