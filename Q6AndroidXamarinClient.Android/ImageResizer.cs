/*
 * Decodes the bytes with Android's BitmapFactory and scales both sides by one factor. It then
 * re-encodes the result as JPEG at quality 100. The assembly-level Dependency attribute registers
 * the class, so shared Xamarin.Forms code can get it as an IImageResizer. Every failure ends in
 * null: bad arguments, undecodable data, a failed compress or a thrown exception.
 */
using System;
using System.IO;
using Android.Graphics;
using Q6AndroidXamarinClient.Common;

[assembly: Xamarin.Forms.Dependency(typeof(Q6AndroidXamarinClient.Droid.ImageResizer))]

namespace Q6AndroidXamarinClient.Droid
{
    // Shrinks an image to fit within width x height (keeping its aspect ratio; never enlarged) and returns it as JPEG.
    // Returns null when the bytes are not an image it can decode.
    public class ImageResizer : IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            try
            {
                if (imageData == null || imageData.Length == 0 || width <= 0 || height <= 0)
                    return null;

                using (Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
                {
                    if (originalImage == null)
                        return null;

                    // The smaller of the two ratios makes the whole image fit, and the cap at 1
                    // stops upscaling. A 4000x3000 photo into 800x800 gives min(0.2, 0.267) = 0.2,
                    // so 800x600. A 400x300 image gives 1 and keeps its size.
                    float scale = Math.Min(1f, Math.Min(width / originalImage.Width, height / originalImage.Height));
                    // Max(1, …) stops a very thin image from collapsing to zero pixels, which
                    // CreateScaledBitmap does not accept. For example, 4000x2 scaled by 0.2 gives
                    // a height of 0.4, which rounds to 0 and is raised to 1.
                    int newWidth = Math.Max(1, (int)Math.Round(originalImage.Width * scale));
                    int newHeight = Math.Max(1, (int)Math.Round(originalImage.Height * scale));

                    using (Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, newWidth, newHeight, true))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        if (!resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms))
                            return null;
                        return ms.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("ResizeImage error: " + ex.Message);
                return null;
            }
        }
    }
}
