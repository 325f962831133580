// Stand-in for SkiaSharp.Views.Forms: an SKCanvasView that paints into a real SkiaSharp surface
// whenever it is invalidated, at its requested size (a phone-sized default otherwise).
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// The size the canvas is painted at: its requested size, else 1080 x 1000.
        /// </summary>
        public SKImageInfo CanvasInfo
        {
            get
            {
                int width = WidthRequest > 0 ? (int)WidthRequest : 1080;
                int height = HeightRequest > 0 ? (int)HeightRequest : 1000;
                return new SKImageInfo(width, height);
            }
        }

        public void InvalidateSurface()
        {
            var info = CanvasInfo;
            using (var surface = SKSurface.Create(info))
                PaintInto(surface, info);
        }

        public void PaintInto(SKSurface surface, SKImageInfo info)
        {
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }
    }
}
