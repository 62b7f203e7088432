using Xamarin.Forms;

namespace ValsaTo
{
    public static class CommonLib
    {
        /// <summary>
        /// Shows text as an information message (type 0 of showAppMessage2) in slPopup, with an OK
        /// button and no callback. It may be called off the main thread (push messages), so it
        /// is posted there.
        /// </summary>
        public static void showMessageInfo(StackLayout slPopup, string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.RootPg.showAppMessage2(0, text, "", DalroNo.LocalesClass.GetMessage("OK"), "", null, slPopup, null);
            });
        }
    }
}
