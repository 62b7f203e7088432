namespace ValsaTo
{
    /// <summary>
    /// Доступ к камере в системе Android и IOS
    /// </summary>
    public interface CameraInterface
    {
        /// <summary>
        /// The imageId, if given, lets the caller match the returned picture to its request.
        /// </summary>
        void LaunchCamera(FileFormatEnum imageType, string imageId=null);

        void LaunchGallery(FileFormatEnum imageType, string imageId = null);

        /// <summary>
        /// Check this before LaunchCamera; CameraStatusText gives the reason to show the user.
        /// </summary>
        bool IsCameraAvailable();

        string CameraStatusText();

    }

    /// <summary>
    /// Тип файла: png, jpeg
    /// </summary>
    public enum FileFormatEnum
    {
        /// <summary>
        /// The chosen format decides how the returned picture is encoded.
        /// </summary>
        PNG,
        JPEG
    }
}
