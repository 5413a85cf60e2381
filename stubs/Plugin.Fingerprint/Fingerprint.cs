// Stand-in for Plugin.Fingerprint: the sensor is present; each authentication asks on the current page for a recognised finger, an unrecognised one or the request's cancel.
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static FingerprintImplementation Current { get; } = new FingerprintImplementation();
    }

    public class FingerprintImplementation
    {
        const string Recognised = "Recognised finger";
        const string Unrecognised = "Unrecognised finger";

        /// <summary>
        /// This always reports a sensor, unlike the plugin, which checks the device.
        /// </summary>
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(true);

        public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            // An action sheet takes the place of the system biometric dialog, and FallbackTitle,
            // AllowAlternativeAuthentication and ConfirmationRequired are ignored.
            var answer = await UserDialogs.Instance.ActionSheetAsync($"{authRequestConfig.Title}: {authRequestConfig.Reason}", authRequestConfig.CancelTitle, null, cancellationToken, Recognised, Unrecognised);
            if (answer == Recognised)
            {
                return new FingerprintAuthenticationResult { Authenticated = true, Status = FingerprintAuthenticationResultStatus.Succeeded };
            }
            return answer == Unrecognised
                ? new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Failed, ErrorMessage = "Fingerprint not recognised." }
                : new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled, ErrorMessage = "Authentication cancelled." };
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Failed,
        Canceled,
        NotAvailable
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

        public string CancelTitle { get; set; }

        public string FallbackTitle { get; set; }

        public bool AllowAlternativeAuthentication { get; set; }

        public bool ConfirmationRequired { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated { get; set; }

        public string ErrorMessage { get; set; }

        public FingerprintAuthenticationResultStatus Status { get; set; }
    }
}
