/*
 * XAML markup extension that turns a Source resource name into an embedded-resource ImageSource,
 * or null when Source is empty.
 */
using System;
using Xamarin.Forms;

namespace ImgClass
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null | Source == "") return null;
            return ImageSource.FromResource(Source);
        }
    }
}
