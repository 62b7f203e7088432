using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace ValsaTo.Droid
{
    [Activity(Label = "ValsaTo", MainLauncher = true)]
    public class MainActivity : Activity
    {
        public const int NOTIFICATION_ID = 100;
        public const string CHANNEL_ID = "valsato_notification";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetDisplayParams();
            CreateNotificationChannel();

            // A notification tap starts this activity with the message's data as extras; its body
            // goes to the app's start page.
            string body = Intent.GetStringExtra("body");
            if (!string.IsNullOrEmpty(body))
            {
                MessagingCenter.Send<string>(body, "OnMessageReceived");
            }
        }

        // The app's layout reads the device's display: its size in pixels and in dp, density, dpi
        // and font scale.
        void SetDisplayParams()
        {
            var metrics = Resources.DisplayMetrics;
            App.screenWidthReal = metrics.WidthPixels;
            App.screenHeightReal = metrics.HeightPixels;
            App.screenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.screenHeight = (int)(metrics.HeightPixels / metrics.Density);
            App.DisplayMetricsDensity = metrics.Density;
            App.DisplayMetricsXdpi = metrics.Xdpi;
            App.DisplayMetricsYdpi = metrics.Ydpi;
            App.fontScale = Resources.Configuration.FontScale;
        }

        void CreateNotificationChannel()
        {
            var channel = new NotificationChannel(CHANNEL_ID, "ValsaTo", NotificationImportance.Default);
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
