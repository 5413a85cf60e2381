/*
 * Biometric contract that reports authentication and biometric types and fingerprint state, and
 * authenticates a user asynchronously with a boolean result.
 */
using System.Threading.Tasks;

namespace BelraRo.Interfaces
{
    public interface IBiometricAuthenticateService
    {
        public string GetAuthenticationType();
        public string GetBiometricType();
        public Task<bool> AuthenticateUserIDWithTouchID();
        public string fingerprintEnabled();

        public bool fingerprintSupported();
    }
}
