// Stand-in for Xam.Plugin.Media (not served here): the phone's camera and gallery. The camera
// "takes" the image file named by DEVICE_CAMERA (none: no camera); the gallery is the folder named
// by DEVICE_GALLERY, whose newest image is picked (none: the user cancelled).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media
{
    /// <summary>
    /// Only the DEVICE_CAMERA file's existence is checked, where the plugin queries the device.
    /// </summary>
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => File.Exists(Environment.GetEnvironmentVariable("DEVICE_CAMERA") ?? "");

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// Of the options only Directory is read: unlike the plugin, this shows no camera and
        /// neither resizes, compresses nor saves to the album.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var photo = Environment.GetEnvironmentVariable("DEVICE_CAMERA");
            var folder = Path.Combine(FileSystem.AppDataDirectory, options.Directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(photo));
            File.Copy(photo, path, true);
            return Task.FromResult(new MediaFile(path));
        }

        /// <summary>
        /// Options are ignored; the plugin resizes by PhotoSize.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            var folder = Environment.GetEnvironmentVariable("DEVICE_GALLERY");
            var newest = Directory.Exists(folder ?? "")
                ? new DirectoryInfo(folder).GetFiles()
                    .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(f.Extension.ToLowerInvariant()))
                    .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
                : null;
            return Task.FromResult(newest == null ? null : new MediaFile(newest.FullName));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public void Dispose()
        {
        }
    }

    public enum PhotoSize
    {
        Medium,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; }

        public int CustomPhotoSize { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int MaxWidthHeight { get; set; }

        public CameraDevice DefaultCamera { get; set; }
    }
}
