// Stands in for the Android head's biometric service: a supported fingerprint device; the sensor itself is the Plugin.Fingerprint stand-in.
using System.Threading.Tasks;
using BelraRo.Interfaces;

namespace BelraRo.Host
{
    public class BiometricAuthenticateService : IBiometricAuthenticateService
    {
        public string GetAuthenticationType() => "Fingerprint";

        public string GetBiometricType() => "Fingerprint";

        public Task<bool> AuthenticateUserIDWithTouchID() => Task.FromResult(false);

        public string fingerprintEnabled() => "false";

        public bool fingerprintSupported() => true;
    }
}
