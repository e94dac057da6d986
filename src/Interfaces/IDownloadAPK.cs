/*
 * Declares a file download into a folder, with completion reported through OnFileDownloaded.
 */
using System;

namespace ImageCapture.Interfaces
{
    public interface IDownloadAPK
    {
        void DownloadFile(string url, string folder);
        event System.EventHandler<DownloadEventArgs> OnFileDownloaded;

    }
}
