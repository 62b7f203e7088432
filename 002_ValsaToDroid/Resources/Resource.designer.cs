// Stands in for the Resource.designer.cs that the Android build generates from Resources/.
namespace ValsaTo.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            // Resources/drawable/icon_foreground.png
            public const int icon_foreground = 0x7f020000;
        }
    }
}
