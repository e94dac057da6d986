// Stand-in for the camera plug-in Plugin.Media, which is not served: the camera is a device of the
// phone. A capture reads the picture file that the setting IMAGECAPTURE_PHOTO names; with no
// picture set it returns null, as a cancelled capture does. The options are taken as they are.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string picture = Environment.GetEnvironmentVariable("IMAGECAPTURE_PHOTO");
            if (string.IsNullOrEmpty(picture))
                return Task.FromResult<MediaFile>(null);
            return Task.FromResult(new MediaFile(File.ReadAllBytes(picture)));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class MediaFile
    {
        readonly byte[] picture;

        public MediaFile(byte[] picture)
        {
            this.picture = picture;
        }

        // A new stream each call, as each reader needs its own position.
        public Stream GetStream()
        {
            return new MemoryStream(picture, false);
        }
    }
}
