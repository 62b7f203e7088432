// Stand-in for the ZXing.Net.Mobile.Forms package (not served): the camera scanner view.
// A camera frame is handed to ProcessFrame; decoding is done by the served ZXing.Net.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        // One camera frame: decoded with ZXing.Net, and raised as a scan result while scanning.
        public Result ProcessFrame(LuminanceSource frame)
        {
            if (!IsScanning)
                return null;
            var result = new BarcodeReaderGeneric().Decode(frame);
            if (result != null)
                OnScanResult?.Invoke(result);
            return result;
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label();
        readonly Label bottom = new Label();

        public ZXingDefaultOverlay()
        {
            Children.Add(top, 0, 0);
            Children.Add(bottom, 0, 2);
        }

        public string TopText { get => top.Text; set => top.Text = value; }
        public string BottomText { get => bottom.Text; set => bottom.Text = value; }
    }
}
