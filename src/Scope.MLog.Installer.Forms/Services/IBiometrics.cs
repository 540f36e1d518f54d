/*
 * Biometric scanning contract whose outcomes arrive through callbacks, not task results; the store
 * variant takes bytes, and the get variant hands a string to onSuccess.
 */
using System;
using System.Threading.Tasks;

namespace Scope.MLog.Installer.Forms.Services
{
    public interface IBiometrics
    {
        bool CanAuthenticate();
        Task ScanBiometricsAndStore(Action onSuccess, Action<Boolean> onFailure, byte[] text);
        Task ScanBiometricsAndGet(Action<string> onSuccess, Action<Boolean> onFailure);
        Task ScanBiometricsValid(Action onSuccess, Action<Boolean> onFailure);
        void CancelBiometricsScan();
    }
}
