/*
 * Declares empty subclasses of Xamarin.Forms controls and a few static helpers. GestureScrollView
 * exposes swipe events that outside code raises through its On methods. CommonServices calls a
 * platform listener only if DependencyService has one. Utilities has publishers and subscribers
 * meet in MessagingCenter on the name of an Events value.
 */
using System;
using Xamarin.Forms;

using DalroNo;


namespace NordaLia
{
    class CardReader
    {
        public CardReader()
        {
        }
    }


    public class TransparentWebView : WebView
    {
        public TransparentWebView()
        {
        }
    }

    public class ExtendedCarouselView : CarouselView
    {
        public ExtendedCarouselView()
        {
        }
    }

    public class ExtendedEntry : Entry
    {
        public ExtendedEntry()
        {
        }
    }

    public class GeoWebView : WebView
    {
        public GeoWebView()
        {
        }
    }

    public class GestureScrollView : ScrollView
    {
        public event EventHandler SwipeLeft;
        public event EventHandler SwipeRight;

        public void OnSwipeLeft()
        {
            // Null event args are passed, and nothing happens when no handler is attached.
            this.SwipeLeft?.Invoke(this, null);
        }

        public void OnSwipeRight()
        {
            this.SwipeRight?.Invoke(this, null);
        }
    }

    public static class CommonServices
    {
        public static void ListenToSmsRetriever()
        {
            IListenToSmsRetriever listener = DependencyService.Get<IListenToSmsRetriever>();
            listener?.ListenToSmsRetriever();
        }
    }


    /***********************************/
    /*   able to subscribe to events   */
    /***********************************/
    public static class Utilities
    {
        /// <summary>
        /// One shared sender object is used for every Notify call.
        /// </summary>
        static readonly object cc = new object();

        /************************/
        /*   subscription       */
        /************************/
        public static void Subscribe<TArgs>(this object subscriber, Events eventSubscribed, Action<TArgs> callBack)
        {
            // The null source filter accepts messages from any sender; the callback receives only
            // the argument.
            MessagingCenter.Subscribe<object, TArgs>(subscriber, eventSubscribed.ToString(), (e, a) => { callBack(a); }, null);
        }

        /************************/
        /*   notify             */
        /************************/
        public static void Notify<TArgs>(Events eventNotified, TArgs argument)
        {
            // Delivery needs the subscriber's TArgs to match this TArgs exactly, and the sender
            // type object matches the subscriptions above.
            MessagingCenter.Send(cc, eventNotified.ToString(), argument);
        }
    }
}
