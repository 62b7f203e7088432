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

            CreateNotificationChannel();

            // A notification tap starts this activity with the message's data as extras; its body
            // goes to the app's start page.
            string body = Intent.GetStringExtra("body");
            if (!string.IsNullOrEmpty(body))
            {
                MessagingCenter.Send<string>(body, "OnMessageReceived");
            }
        }

        void CreateNotificationChannel()
        {
            var channel = new NotificationChannel(CHANNEL_ID, "ValsaTo", NotificationImportance.Default);
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
