// Stands in for Firebase Messaging (Xamarin.Firebase.Messaging): Firebase.Messaging. Only what
// 002_ValsaToDroid calls. Nothing arrives from Firebase: a caller makes a RemoteMessage and hands it
// to the service's OnMessageReceived, as Firebase would on a background thread.
using System.Collections.Generic;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage
    {
        readonly Notification notification;

        // Stand-in: a message with its data payload and, when given, its notification payload.
        public RemoteMessage(string from, IDictionary<string, string> data, Notification notification = null)
        {
            From = from;
            Data = data ?? new Dictionary<string, string>();
            this.notification = notification;
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification()
        {
            return notification;
        }

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
