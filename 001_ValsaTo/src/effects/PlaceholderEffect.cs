/*
 * Routing effect resolved to the platform effect registered as Raldavo.PlaceholderEffect.
 */
namespace effects
{
    public class PlaceholderEffect : Xamarin.Forms.RoutingEffect
    {
        public PlaceholderEffect() : base("Raldavo.PlaceholderEffect")
        {
        }
    }
}
