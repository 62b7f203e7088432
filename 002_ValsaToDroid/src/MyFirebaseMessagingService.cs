/*
 * Receives Firebase Cloud Messaging callbacks: it stores each refreshed registration token in the
 * app's private preferences, and turns incoming messages into a tapable system notification plus a
 * styled toast. A message's title and body are taken from its data payload first and from its
 * notification payload otherwise. The whole data dictionary is forwarded as extras to MainActivity
 * when the notification is tapped.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.OS;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using AndroidX.Core.App;
using Firebase.Messaging;
using Android;

namespace ValsaTo.Droid
{
    [Service(DirectBootAware = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        // Firebase calls this whenever the registration token changes, so it overwrites the single
        // stored "FirebaseTokenKey" entry in the "ValsaTo" preferences with the latest value.
        public override void OnNewToken(string token)
        {
            var ctx = (Android.Content.Context)Application.Context;
            var editor = ctx.GetSharedPreferences("ValsaTo", FileCreationMode.Private).Edit();
            editor.PutString("FirebaseTokenKey", token);
            // Commit writes synchronously, so the token is already on disk before the registration
            // step runs.
            editor.Commit();

            Log.Debug(TAG, "Refreshed token: " + token);
            SendRegistrationToServer(token);
        }

        // Only logs the token; nothing is sent anywhere.
        void SendRegistrationToServer(string token)
        {
            Log.Debug(TAG, "Successful send to server token " + token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            RemoteMessage.Notification notification = message.GetNotification();
            IDictionary<string, string> msgData = message.Data;
            var from = message.From;
            Log.Debug(TAG, "From: " + from);

            string body = "";
            string title = "";

            // The data payload wins only when it has both keys. For example, data holding just
            // "title" falls through to the notification payload.
            if (msgData != null && msgData.ContainsKey("body") && msgData.ContainsKey("title"))
            {
                body = msgData["body"];
                title = msgData["title"];
            }
            else if(notification != null)
            {
                body = message.GetNotification().Body;
                title = message.GetNotification().Title;
            }

            // A message missing either the title or the body, or with either one empty, is logged
            // by sender only and shows nothing.
            if (!string.IsNullOrEmpty(body) && !string.IsNullOrEmpty(title))
            {
                Log.Debug(TAG, "Notification Message Body: " + body);
                SendNotification(title, body, message.Data);
            }
        }

        void SendNotification(string title, string body, IDictionary<string, string> data)
        {
            // ClearTop reuses an existing MainActivity in the task instead of stacking another one
            // above it, and each data entry becomes a string extra.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }
            // A fixed request code together with UpdateCurrent means the newest message's extras
            // replace those in any earlier pending intent.
            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                                      .SetSmallIcon(Resource.Drawable.icon_foreground)
                                      .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Drawable.icon_foreground))
                                      .SetColor(Color.ParseColor("#0096D6"))
                                      .SetContentTitle(title)
                                      .SetContentText(body)
                                      .SetAutoCancel(true)
                                      .SetShowWhen(false)
                                      .SetContentIntent(pendingIntent);

            var managerCompat = NotificationManagerCompat.From(this);
            // Reusing the same notification id replaces the previously shown notification instead
            // of adding a new one.
            managerCompat.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());

            // Toast errors are swallowed so the notification that was already posted stays in
            // place.
            try
            {
                ShowToast(body, true);
            }
            catch { }
        }

        public void ShowToast(string text, bool IsLengthShort = false)
        {
            // Toasts must be created on a looper thread, so the work is posted to the main looper
            // instead of running on the calling thread.
            var q = new Handler(Looper.MainLooper);
            Java.Lang.Runnable qq = new Java.Lang.Runnable(() =>
            {
                var toastLength = IsLengthShort ? ToastLength.Short : ToastLength.Long;
                var toast = Toast.MakeText(Application.Context, text, toastLength);
                var view = (ViewGroup)toast.View;

                // Styling is applied only when the toast exposes a view whose first child is a
                // TextView.
                if (view != null && view.ChildCount > 0)
                {
                    if (view.GetChildAt(0) is TextView messageTextView)
                    {
                        messageTextView.SetBackgroundColor(Color.AntiqueWhite);
                        messageTextView.SetTextColor(Color.ParseColor("#303e9f"));
                        messageTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 20.0f);
                    }
                }

                // Multiplying the default background by the colour tints it, and the flat
                // background colour then overrides it.
                if (view != null)
                {
                    var colorFilter = new PorterDuffColorFilter(Color.AntiqueWhite, PorterDuff.Mode.Multiply);
                    toast.View.Background.SetColorFilter(colorFilter);
                    toast.View.SetBackgroundColor(Color.AntiqueWhite);
                }
                toast.Show();
            });
            q.Post(qq);
        }
    }
}
