// Stand-in for Plugin.Media (not served here): CrossMedia.Current, the device's camera and photo library; the photo taken or picked is the image file named by CrossMedia.PhotoFile (null = the person cancelled).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly IMedia current = new MediaImplementation();
        static volatile string photoFile;

        public static IMedia Current => current;

        // Test/example hook: the image file the camera takes or the person picks from the gallery.
        // null means the person cancels (TakePhotoAsync/PickPhotoAsync answer null).
        public static string PhotoFile
        {
            get => photoFile;
            set => photoFile = value;
        }
    }

    sealed class MediaImplementation : IMedia
    {
        bool initialized;

        public Task<bool> Initialize()
        {
            initialized = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Fixed at true, whereas the plugin reports whether the device has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            // The options are checked for null but otherwise ignored: no resizing by PhotoSize, no
            // Directory or Name, no album save.
            return Task.FromResult(Photo());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(Photo());
        }

        MediaFile Photo()
        {
            if (!initialized)
                throw new InvalidOperationException("Only call this method after Initialize() has completed.");
            string path = CrossMedia.PhotoFile;
            if (path == null)
                return null;
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
                throw new FileNotFoundException("The photo file does not exist.", path);
            return new MediaFile(path, () => File.OpenRead(path));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => streamGetter();

        /// <summary>
        /// Does nothing, so GetStream keeps working after Dispose, whereas the plugin's MediaFile
        /// throws ObjectDisposedException then.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; } = CameraDevice.Rear;
        public bool? AllowCropping { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom
    }
}
