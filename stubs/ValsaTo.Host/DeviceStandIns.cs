// Stands in for the phone's Xamarin.Forms platform: the device services that the Android head
// registers with DependencyService (push topics, app exit, SMS retriever, contacts, permissions,
// cache, camera) and its NFC reader, answering through the text screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NordaLia;
using Xamarin.Forms;

namespace ValsaTo.Host
{
    sealed class HostFcm : IFCM
    {
        public readonly HashSet<string> Topics = new HashSet<string>();
        public string Token => "host-push-token";
        public void Subscribe(string[] topics) { foreach (var t in topics) Subscribe(t); }
        public void Subscribe(string topic) => Topics.Add(topic);
        public void UnsubscribeAll() => Topics.Clear();
        public void Unsubscribe(string topic) => Topics.Remove(topic);
    }

    sealed class HostFinishApp : IFinishApp
    {
        readonly HostDriver host;
        public HostFinishApp(HostDriver host) { this.host = host; }
        public void ExitApp() => host.Exit("ExitApp");
        public void FinishApp() => host.Exit("FinishApp");
    }

    /// <summary>
    /// The SMS retriever: a code the bank server stand-in "sent" arrives as an SMS text a moment
    /// after the app listens (or at once while it listens), once per listen.
    /// </summary>
    sealed class HostSmsRetriever : IListenToSmsRetriever
    {
        readonly HostDriver host;
        bool listening;
        string pending;
        public HostSmsRetriever(HostDriver host) { this.host = host; }

        public void ListenToSmsRetriever() { listening = true; Deliver(); }

        /// <summary>Called on the UI thread when the bank server sends an SMS.</summary>
        public void Received(string phone, string code)
        {
            host.Notice($"sms to {phone}: code {code}");
            pending = code;
            Deliver();
        }

        void Deliver()
        {
            if (!listening || pending == null) return;
            var text = $"<#> Code {pending}";
            listening = false;
            pending = null;
            host.Loop.PostDelayed(300, () => Utilities.Notify(Events.SmsRecieved, text));
        }
    }

    sealed class HostContacts : IContactService
    {
        static readonly PhoneContactInfo[] contacts =
        {
            new PhoneContactInfo { PhoneContactID = "1", ContactName = "Anna", ContactNumber = "+380501112233" },
            new PhoneContactInfo { PhoneContactID = "2", ContactName = "Petro", ContactNumber = "+380674445566" },
        };

        public Task<List<PhoneContactInfo>> GetAllPhoneContactsAsync(IEnumerable<int> filterIds)
            => Task.FromResult(contacts.Where(c => filterIds == null || filterIds.Contains(int.Parse(c.PhoneContactID))).ToList());
    }

    sealed class HostDevicePermission : IDevicePermission
    {
        public bool GetPermissionCamera() => true;
        public bool GetPermissionInternet() => true;
        public bool GetPermissionStorage() => true;
        public bool GetPermissionContact() => true;
        public bool GetAnimationStatus() => false;
        public string GetVersionOS() => "11";
        public string GetDeviceModel() => "Host";
        public string GetDeviceOS() => "Android";
        public string GetAppHashCode() => "host";
        public bool NFCExists() => true;
        public void NFCDisable() { }
    }

    /// <summary>Nothing is cached on this device.</summary>
    sealed class HostClearCache : IClearCache
    {
        public void Clear() { }
    }

    /// <summary>The camera takes a blank 1x1 picture at once and hands it back as the platform does.</summary>
    sealed class HostCamera : CameraInterface
    {
        static readonly byte[] blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
        readonly HostDriver host;
        public HostCamera(HostDriver host) { this.host = host; }

        public void LaunchCamera(FileFormatEnum imageType, string imageId = null) => Answer();
        public void LaunchGallery(FileFormatEnum imageType, string imageId = null) => Answer();
        public bool IsCameraAvailable() => true;
        public string CameraStatusText() => "";

        void Answer()
        {
            host.Notice("camera: blank picture taken");
            host.Loop.PostDelayed(100, () => MessagingCenter.Send<byte[], byte[]>((byte[])blank.Clone(), "ImageSelected", (byte[])blank.Clone()));
        }
    }

    /// <summary>The NFC reader: between "NFC_Enable" and "NFC_Disable" a card given on the screen is sent back as "CardInfo".</summary>
    sealed class HostNfc
    {
        readonly HostDriver host;
        public bool Reading { get; private set; }

        public HostNfc(HostDriver host)
        {
            this.host = host;
            MessagingCenter.Subscribe<object>(this, "NFC_Enable", _ => { Reading = true; host.Notice("nfc: hold a card to the phone (card <number>)"); });
            MessagingCenter.Subscribe<object>(this, "NFC_Disable", _ => Reading = false);
        }

        public bool Read(string number)
        {
            if (!Reading) return false;
            MessagingCenter.Send<object, string>(this, "CardInfo", number);
            return true;
        }
    }
}
