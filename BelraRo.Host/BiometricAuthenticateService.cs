// Stands in for the Android head's biometric service: this device has no sensor.
using System.Threading.Tasks;
using BelraRo.Interfaces;

namespace BelraRo.Host
{
    public class BiometricAuthenticateService : IBiometricAuthenticateService
    {
        public string GetAuthenticationType() => "None";

        public string GetBiometricType() => "None";

        public Task<bool> AuthenticateUserIDWithTouchID() => Task.FromResult(false);

        public string fingerprintEnabled() => "false";

        public bool fingerprintSupported() => false;
    }
}
