/*
 * Carries one flag, set at construction, saying whether a file was saved.
 */
namespace ImageCapture.Interfaces
{
    public class DownloadEventArgs : System.EventArgs
    {
        public bool FileSaved;
        public DownloadEventArgs(bool fileSaved)
        {
            FileSaved = fileSaved;
        }
    }
}
