// Stand-in for Xamarin.FFImageLoading (not served here): loads an image file, scales it down to a
// width and encodes it as JPEG, handing on to SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadFile(string path) => new TaskParameter(path);
    }

    public class TaskParameter
    {
        readonly string _path;
        int _width;

        public TaskParameter(string path)
        {
            _path = path;
        }

        /// <summary>Scales down to this width, keeping the aspect ratio; never up.</summary>
        public TaskParameter DownSample(int width)
        {
            _width = width;
            return this;
        }

        public Task<Stream> AsJPGStreamAsync(int quality) => Task.Run<Stream>(() =>
        {
            using (var original = SKBitmap.Decode(_path))
            {
                var bitmap = original;
                if (_width > 0 && original.Width > _width)
                    bitmap = original.Resize(new SKImageInfo(_width, (int)Math.Round((double)original.Height * _width / original.Width)),
                        new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    if (bitmap != original) bitmap.Dispose();
                    return new MemoryStream(data.ToArray());
                }
            }
        });
    }
}
