using System.IO;
using System.Linq;
using Android.Graphics;
using Xamarin.Forms;

namespace Ixsatra.Droid
{
    public class ImageScaller
    {
        public static byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            BitmapFactory.Options options = new BitmapFactory.Options
            {
                InPurgeable = true // Inform system to be able to purge pixel when system is running low on memory
            };

            // DecodeByteArray returns null for data it cannot decode, so the size checks below
            // would then throw.
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            float finalWidth = 0, finalHeight = 0;

            if (originalImage.Height > originalImage.Width)
            {
                finalWidth = height;
                float percent = originalImage.Height / height;
                finalHeight = originalImage.Width / percent;
            }
            else
            {
                finalHeight = width;
                float percent = originalImage.Width / width;
                finalWidth = originalImage.Height / percent;
            }

            // The branches above leave the target width in finalHeight and the target height in
            // finalWidth.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)finalHeight, (int)finalWidth, true);
            using (MemoryStream ms = new MemoryStream())
            {
                // PNG is lossless, so the quality argument 0 has no effect on the output.
                resizedImage.Compress(Bitmap.CompressFormat.Png, 0, ms);
                // Compress has already written every pixel into the stream, so the bitmap can be
                // released before the bytes are copied out.
                resizedImage.Recycle(); // Post processing to release pixel

                return ms.ToArray();
            }
        }
    }
}
