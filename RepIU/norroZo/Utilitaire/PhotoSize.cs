using System.Threading;

namespace norroZo.Utilitaire
{
    // Tailles servies pour une photo (PhotoHelper : 64, 128, 256, 512, 1024 px, ou l'original).
    public enum PhotoSize
    {
        ORIGINAL = 0,
        THUMBNAIL = 1,
        SMALL = 2,
        MEDIUM = 3,
        LARGE = 4,
        XLARGE = 5,
    }

    /// <summary>
    /// Initial and maximum count are both 1: pair every WaitOne with one Release, since an extra
    /// Release throws SemaphoreFullException.
    /// </summary>
    public static class MetierSequencePhoto
    {
        // Un seul téléchargement de photo à la fois auprès du service parent.
        public static readonly Semaphore _DownloadPhotoFromParentSync = new Semaphore(1, 1);
    }
}
