/*
 * Declares Android queries for camera, internet, storage and contact permissions, animation
 * status, OS version and name, device model, app hash code, and NFC presence and disabling.
 */
namespace NordaLia
{
    /// <summary>
    /// Запрос прав для Android
    /// </summary>
    public interface IDevicePermission
    {
        bool GetPermissionCamera();

        bool GetPermissionInternet();

        bool GetPermissionStorage();

        bool GetPermissionContact();

        bool GetAnimationStatus();

        string GetVersionOS();

        string GetDeviceModel();

        string GetDeviceOS();

        string GetAppHashCode(); 

        bool NFCExists();

        void NFCDisable();
    }
}
