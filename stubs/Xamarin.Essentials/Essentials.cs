// Stand-in for the Xamarin.Essentials package, whose netstandard build throws on every member the
// app calls. These do the work on this machine instead of a phone: SecureStorage in a file of the
// data folder (VALSATO_DATA, else ~/.valsato), Clipboard in memory (it prints what is copied),
// Launcher/Browser/PhoneDialer/Share print what they would open, Permissions are granted, DeviceInfo
// describes this machine, Contacts are read from contacts.txt in the data folder ("Name;phone;phone" a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    static class DataFolder
    {
        public static string Path
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("VALSATO_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".valsato");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class SecureStorage
    {
        static readonly object sync = new object();
        static string FilePath => Path.Combine(DataFolder.Path, "securestorage.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (sync)
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (sync)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (sync)
                File.Delete(FilePath);
        }
    }

    public static class Clipboard
    {
        static string text;
        public static Task<string> GetTextAsync() => Task.FromResult(text);
        public static Task SetTextAsync(string value) { text = value; Console.WriteLine("[clipboard] " + value); return Task.CompletedTask; }
    }

    public static class Launcher
    {
        /// <summary>
        /// Always true in this stub, whatever the URI. Xamarin.Essentials instead asks the platform
        /// whether an installed app can open it.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public static Task OpenAsync(Uri uri) { Console.WriteLine("[launcher] open " + uri); return Task.CompletedTask; }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) { Console.WriteLine("[browser] open " + uri); return Task.CompletedTask; }
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine("[dialer] call " + number);
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request) { Console.WriteLine("[share] " + request.Title + ": " + request.Text); return Task.CompletedTask; }
        public static Task RequestAsync(ShareFileRequest request) { Console.WriteLine("[share] " + request.Title + ": " + request.File.FullPath); return Task.CompletedTask; }
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(DataFolder.Path, "cache")).FullName;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class ContactsRead : BasePermission { }
        public class Flashlight : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public struct DeviceIdiom
    {
        readonly string name;
        DeviceIdiom(string name) { this.name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public override string ToString() => name;
    }

    public struct DevicePlatform
    {
        readonly string name;
        public DevicePlatform(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => Environment.MachineName;
        public static string Model => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static string VersionString => Environment.OSVersion.Version.ToString();
        /// <summary>
        /// Fixed to Phone in this stub, unlike Xamarin.Essentials, which reports the idiom of the
        /// device it runs on.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DevicePlatform Platform => new DevicePlatform(Environment.OSVersion.Platform.ToString());
    }

    public class ContactPhone
    {
        public string PhoneNumber { get; set; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public List<ContactPhone> Phones { get; set; } = new List<ContactPhone>();
    }

    public static class Contacts
    {
        public static Task<IEnumerable<Contact>> GetAllAsync()
        {
            string file = Path.Combine(DataFolder.Path, "contacts.txt");
            var contacts = !File.Exists(file) ? new List<Contact>() : File.ReadAllLines(file)
                .Where(line => line.Trim() != "")
                .Select(line => line.Split(';'))
                .Select(parts => new Contact { DisplayName = parts[0], Phones = parts.Skip(1).Select(p => new ContactPhone { PhoneNumber = p.Trim() }).ToList() })
                .ToList();
            return Task.FromResult<IEnumerable<Contact>>(contacts);
        }
    }
}
