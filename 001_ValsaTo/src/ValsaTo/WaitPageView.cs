/*
 * A content view that fills its space with one stack in the wait-page gradient colour and keeps a
 * public running flag for a wait indicator. SetIndicator picks start or stop; StartIndicator loops
 * on a delay until StopIndicator clears the shared flag.
 */
using System.Threading.Tasks;
using static DalroNo.CreatorClass;
using static DalroNo.PrgConstants;

using Xamarin.Forms;

namespace ValsaTo
{
    #region WaitPageView class
    public class WaitPageView : ContentView
    {
        #region Constant
        Color _defaultStartColor = DalroNo.PrgConstants.GetColorGradientHexWaitPage(2);
        const int posMin = 150;
        #endregion

        #region Default
        StackLayout sl;
        int intervalPicture = 150; // moving elements interval
        public bool IsRunIndicator;
        public int pos = 250; // start position
        public int dir = 1;
        public float offset;
        #endregion

        #region Constructor
        public WaitPageView()
        {
            sl = DalroNo.CreatorClass.CreatorStack(
                new StackLayout
                {
                    BackgroundColor = _defaultStartColor,
                }, "HFE,VFE", null, null, null);

            Content = sl;
        }
        #endregion

        #region SetIndicator
        public void SetIndicator(bool IsRunning)
        {
            if (IsRunning)
                StartIndicator();
            else
                StopIndicator();
        }
        #endregion

        #region StartIndicator
        /// <summary>
        /// Being async void, it cannot be awaited, so SetIndicator returns as soon as the first
        /// delay begins.
        /// </summary>
        public async void StartIndicator()
        {
            IsRunIndicator = true;

            // Checks the flag every intervalPicture milliseconds, 150 by default, so the loop ends
            // at most one delay after StopIndicator sets it false.
            while (IsRunIndicator)
            {
                await Task.Delay(intervalPicture);
            }

        }
        #endregion

        #region StopIndicator
        public void StopIndicator()
        {
            IsRunIndicator = false;
        }
        #endregion
    }
    #endregion
}
