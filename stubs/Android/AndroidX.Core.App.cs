// Stands in for AndroidX.Core (Xamarin.AndroidX.Core): AndroidX.Core.App. Only what 002_ValsaToDroid
// calls; notifications go to the one system NotificationManager.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    /// <summary>
    /// The icon, color and show-when setters are dropped, so a notification with no small icon is
    /// posted, which Android rejects; Build returns the one object that later setters keep
    /// changing.
    /// </summary>
    public class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) { return this; }

            public Builder SetLargeIcon(Bitmap icon) { return this; }

            public Builder SetColor(int argb) { return this; }

            public Builder SetShowWhen(bool show) { return this; }

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    public sealed class NotificationManagerCompat
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager)
        {
            this.manager = manager;
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        }

        public void Notify(int id, Notification notification)
        {
            manager.Notify(id, notification);
        }
    }
}
