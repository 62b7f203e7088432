// Stands in for the Android SDK (Mono.Android): Android.OS. Only what 002_ValsaToDroid calls, plus
// Looper.PrepareMainLooper, with which the host makes its UI thread the main looper.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        public ICollection<string> KeySet()
        {
            return values.Keys;
        }
    }

    public sealed class Looper
    {
        SynchronizationContext context;

        public static Looper MainLooper { get; } = new Looper();

        // Binds the main looper to the calling thread's SynchronizationContext.
        public static void PrepareMainLooper()
        {
            MainLooper.context = SynchronizationContext.Current;
        }

        // Queued on the bound thread; with none bound, run at once on the caller's thread.
        internal void Post(Action action)
        {
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }

    public class Handler
    {
        readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        public bool Post(Java.Lang.Runnable r)
        {
            looper.Post(r.Run);
            return true;
        }
    }
}
