/*
 * Keeps one photo in three forms: a Xamarin.Forms ImageSource for display, a raw stream, and its
 * Base64 text. CaptureImage fills all three from the camera through the media plugin.
 * SetImageAsSource rebuilds them from Base64 text that was stored earlier. AppImages converts
 * between streams and Base64 in both directions for both paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using System.IO;
using static ImageCapture.Data.Database;
using ImageCapture.ViewModels;
using ImageCapture.Interfaces;
using ImageCapture.Models;
using Newtonsoft.Json;
namespace ImageCapture.Services
{

    public class ImageHandling
    {
        public ImageSource ImageSource { get; set; }

        public Stream _thumbStream { get; set; }
        public string _thumbnailImg { get; set; }

        public void SetImageAsSource(string thumbnailBinary)
        {

            try
            {
                // The factory runs later, so the text is decoded again each time the image loads.
                // Bad Base64 instead throws on the next line, after ImageSource has already been
                // replaced, while the other two properties keep their earlier values.
                ImageSource = ImageSource.FromStream(() => AppImages.Base64toStream(thumbnailBinary));
                _thumbStream = AppImages.Base64toStream(thumbnailBinary);
                _thumbnailImg = thumbnailBinary;
            }
            catch (Exception e)
            {
                e.WriteToFile(true);
            }
        }


        public async Task<string> CaptureImage(object sender, EventArgs e)
        {
            MediaFile photo;
            try
            {
                {
                    // Requests a small photo at compression quality 30 with cropping allowed. The
                    // text returned below is the Base64 of this photo.
                    photo = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        CompressionQuality = 30,
                        PhotoSize = PhotoSize.Small,
                        AllowCropping = true
                    });

                }
                if (photo != null)
                {
                    // Each GetStream call gives a fresh stream, so the preview, the thumbnail
                    // stream and the text conversion do not share a read position; the stream of
                    // the conversion is closed once read.
                    ImageSource = ImageSource.FromStream(() => { return photo.GetStream(); });
                    _thumbStream = photo.GetStream();
                    using (Stream thumb = photo.GetStream()) _thumbnailImg = AppImages.StreamToBase64String(thumb);
                    return _thumbnailImg;
                }
                else
                {
                    // A null photo means no picture was taken, so the caller gets an empty string
                    // and all three properties keep their earlier values.
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and then thrown again, so the caller still sees them.
                ex.WriteToFile(true);
                throw ex;
            }
        }
    }
    public static class AppImages
    {
        public static string StreamToBase64String(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end, so a stream that was
                // already read part way yields only the rest.
                input.CopyTo(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        public static Stream Base64toStream(String input)
        {
            // The new stream starts at position 0 over the decoded bytes. Text that is not valid
            // Base64 throws FormatException here.
            return new MemoryStream(Convert.FromBase64String(input));
        }
    }
}
