// Stands in for the Android SDK (Mono.Android): Android.Content and Android.Content.Res. Only what
// 002_ValsaToDroid calls. Shared preferences are kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Intent flags, the file creation mode and the package context are all accepted and then
    /// ignored here.
    /// </summary>
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Context
    {
        public const string NotificationService = "notification";

        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var prefs))
                    preferences[name] = prefs = new SharedPreferences();
                return prefs;
            }
        }

        public object GetSystemService(string name)
        {
            // Any name other than the notification service gives null here, whereas Android
            // returns its other system services for their names.
            return name == NotificationService ? NotificationManager.Instance : null;
        }

        // A new instance of the activity is made for every start (the standard launch mode, where
        // ClearTop also finishes and recreates an existing one); it runs on the main looper.
        public void StartActivity(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                // Only the type is used here, whereas Android resolves the activity through the
                // manifest and throws ActivityNotFoundException for one that is not declared.
                var activity = (Activity)System.Activator.CreateInstance(intent.ActivityType);
                activity.Intent = intent;
                activity.OnCreate(null);
            });
        }
    }

    public class Intent
    {
        Bundle extras;

        public Intent(Context packageContext, Type type)
        {
            ActivityType = type;
        }

        internal Type ActivityType { get; }

        public Bundle Extras => extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (extras ?? (extras = new Bundle())).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras?.GetString(name);
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    sealed class SharedPreferences : ISharedPreferences
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string GetString(string key, string defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        // Changes reach the preferences only on Commit.
        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, string> pending = new Dictionary<string, string>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                pending[key] = value;
                return this;
            }

            public bool Commit()
            {
                lock (prefs.values)
                    foreach (var kv in pending)
                        prefs.values[kv.Key] = kv.Value;
                // Commit always reports true here, whereas on Android it returns false when
                // writing to storage fails.
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
    }

    // The user's settings; the default font size.
    public class Configuration
    {
        public float FontScale { get; } = 1f;
    }
}
