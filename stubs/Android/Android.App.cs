// Stands in for the Android SDK (Mono.Android): Android.App. Only what 002_ValsaToDroid calls, plus
// NotificationManager.Posted/Open, which play the notification shade and a user's tap.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool DirectBootAware { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }
    }

    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000
    }

    public sealed class PendingIntent
    {
        readonly Context context;
        readonly Intent intent;

        PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }

        // Starts the activity the intent names, on the main looper.
        public void Send()
        {
            context.StartActivity(intent);
        }
    }

    public sealed class Notification
    {
        internal int Id;
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public sealed class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public sealed class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        readonly HashSet<string> channels = new HashSet<string>();

        // Stand-in: the notifications in the shade, oldest first.
        public List<Notification> Posted { get; } = new List<Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            channels.Add(channel.Id);
        }

        // As on Android 8+, a notification for a channel that was never created is dropped; one
        // with the id of a posted notification replaces it.
        public void Notify(int id, Notification notification)
        {
            if (!channels.Contains(notification.ChannelId))
            {
                Console.Error.WriteLine("E/NotificationService: No Channel found for channelId=" + notification.ChannelId + ", id=" + id);
                return;
            }
            notification.Id = id;
            int i = Posted.FindIndex(n => n.Id == id);
            if (i >= 0)
                Posted[i] = notification;
            else
                Posted.Add(notification);
        }

        // Stand-in: the user taps Posted[index]; an auto-cancel notification leaves the shade.
        public void Open(int index)
        {
            var notification = Posted[index];
            if (notification.AutoCancel)
                Posted.RemoveAt(index);
            notification.ContentIntent?.Send();
        }
    }
}
