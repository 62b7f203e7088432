// Stand-in for the Plugin.Fingerprint package (not served): the phone's fingerprint sensor.
// The machine has no sensor; this one reports a sensor and accepts the finger.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig);
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new HostFingerprint();

        /// <summary>
        /// Reports a sensor and accepts every request without asking for a finger. The real
        /// Plugin.Fingerprint result depends on the device's sensor and the user, and can fail or
        /// be cancelled.
        /// </summary>
        class HostFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(true);

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
            {
                Console.WriteLine("[fingerprint] " + authRequestConfig.Title + ": " + authRequestConfig.Reason + " -> accepted");
                return Task.FromResult(new FingerprintAuthenticationResult { Authenticated = true });
            }
        }
    }
}
