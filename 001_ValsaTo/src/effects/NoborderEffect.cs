/*
 * Declares routing effects resolved to platform effects in the Raldavo group, plus an attached
 * CornerRadius property that attaches or detaches RoundCornersEffect as its value changes.
 */
using System.Linq;
using Xamarin.Forms;

namespace effects
{
    public class NoborderEffect : Xamarin.Forms.RoutingEffect
    {
        public NoborderEffect() : base("Raldavo.NoborderEffect")
        {
        }
    }

    public class RoundCornersEffect : Xamarin.Forms.RoutingEffect
    {
        public RoundCornersEffect() : base("Raldavo.RoundCornersEffect")
        {
        }

        /// <summary>
        /// Defaults to 0, so no effect is attached until a positive value is set.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(RoundCornersEffect), 0, BindingMode.OneWay, null, OnCornerRadiusChanged);

        public static int GetCornerRadius(BindableObject view)
        {
            return (int)view.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject view, int value)
        {
            view.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Setting 8 adds one effect; a later 12 finds it and adds none; 0 removes it. Negative
        /// values and non-View targets change nothing.
        /// </summary>
        static void OnCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            View view = bindable as View;
            if (view == null)
            {
                return;
            }

            int cornerRadius = (int)newValue;
            RoundCornersEffect layoutEffect = view.Effects.OfType<RoundCornersEffect>().FirstOrDefault();

            if (cornerRadius > 0 && layoutEffect == null)
            {
                view.Effects.Add(new RoundCornersEffect());
            }

            if (cornerRadius == 0 && layoutEffect != null)
            {
                view.Effects.Remove(layoutEffect);
            }
        }
    }
}
