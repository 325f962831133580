// Stand-in for Android's bitmaps: decoding, scaling and compressing are handed on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        internal SKBitmap Pixels;

        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skformat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Webp;
            using (var data = SKImage.FromBitmap(Pixels).Encode(skformat, quality))
                data.SaveTo(stream);
            return true;
        }

        public void Recycle()
        {
            Pixels.Dispose();
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InPurgeable { get; set; }
        }

        /// <summary>
        /// Null for data that is not a picture, as on Android.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var pixels = SKBitmap.Decode(new SKMemoryStream(new System.ReadOnlySpan<byte>(data, offset, length).ToArray()));
            return pixels == null ? null : new Bitmap(pixels);
        }
    }
}
