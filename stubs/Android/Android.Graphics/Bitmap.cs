// Stand-in for Mono.Android (not served here): the Android.Graphics members the image resizer calls (BitmapFactory.DecodeByteArray, Bitmap.CreateScaledBitmap, Bitmap.Compress), done with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : IDisposable
    {
        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        /// <summary>
        /// Throws once the bitmap is recycled, whereas Android's getWidth and getHeight log a
        /// warning and still return the size.
        /// </summary>
        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        SKBitmap Pixels => pixels ?? throw new InvalidOperationException("Can't use a recycled bitmap.");

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new ArgumentException("width and height must be > 0");
            var sampling = filter
                ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)
                : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            SKBitmap scaled = src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType), sampling);
            if (scaled == null)
                throw new InvalidOperationException("The bitmap could not be scaled.");
            return new Bitmap(scaled);
        }

        // Writes the bitmap to the stream in the given format; quality 0..100 (used by JPEG).
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format == null)
                throw new ArgumentNullException(nameof(format));
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (quality < 0 || quality > 100)
                throw new ArgumentException("quality must be 0..100");
            return Pixels.Encode(stream, format.Format, quality);
        }

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        /// <summary>
        /// Recycles the pixels here, whereas in Xamarin.Android Dispose only releases the managed
        /// peer and does not recycle the Java bitmap.
        /// </summary>
        public void Dispose() => Recycle();

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);

            CompressFormat(SKEncodedImageFormat format)
            {
                Format = format;
            }

            internal SKEncodedImageFormat Format { get; }
        }
    }

    public static class BitmapFactory
    {
        // null when the bytes are not an image it can decode, as on Android.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (offset < 0 || length < 0 || offset + length > data.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            using (var stream = new MemoryStream(data, offset, length, false))
            {
                SKBitmap decoded = SKBitmap.Decode(stream);
                return decoded == null ? null : new Bitmap(decoded);
            }
        }
    }
}
