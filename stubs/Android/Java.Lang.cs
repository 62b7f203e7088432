// Stands in for the Android SDK (Mono.Android): Java.Lang. Only what 002_ValsaToDroid calls.
using System;

namespace Java.Lang
{
    public class Runnable
    {
        readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public void Run()
        {
            handler();
        }
    }
}
