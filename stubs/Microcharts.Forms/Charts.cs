// Stand-in for Microcharts and Microcharts.Forms: entries, a bar chart that draws its bars and
// labels with SkiaSharp, and the chart view that paints it.
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor TextColor { get; set; } = SKColors.Gray;
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; } = new Entry[0];
        public SKColor BackgroundColor { get; set; } = SKColors.White;
        public float LabelTextSize { get; set; } = 16;
        /// <summary>
        /// MinValue and MaxValue stay as set, 0 by default, unlike Microcharts, which widens them
        /// to cover every entry's value.
        /// </summary>
        public float MinValue { get; set; }
        public float MaxValue { get; set; }

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        public abstract void DrawContent(SKCanvas canvas, int width, int height);
    }

    public class BarChart : Chart
    {
        /// <summary>
        /// One bar per entry, scaled between MinValue and MaxValue, with the value label above the
        /// bar and the entry label below it.
        /// </summary>
        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            if (entries.Count == 0)
                return;
            float slot = (float)width / entries.Count;
            float top = LabelTextSize * 1.5f;
            float bottom = height - LabelTextSize * 1.5f;
            float range = Math.Max(MaxValue - MinValue, 1);
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                float ratio = Math.Max(0, Math.Min(1, (entry.Value - MinValue) / range));
                float barTop = bottom - (bottom - top) * ratio;
                float left = i * slot + slot * 0.15f;
                using (var bar = new SKPaint { Style = SKPaintStyle.Fill, Color = entry.Color })
                    canvas.DrawRect(new SKRect(left, barTop, left + slot * 0.7f, bottom), bar);
                using (var text = new SKPaint { Color = entry.TextColor, TextSize = LabelTextSize, TextAlign = SKTextAlign.Center, IsAntialias = true })
                {
                    if (entry.ValueLabel != null)
                        canvas.DrawText(entry.ValueLabel, i * slot + slot / 2, barTop - 4, text);
                    if (entry.Label != null)
                        canvas.DrawText(entry.Label, i * slot + slot / 2, height - 4, text);
                }
            }
        }
    }
}

namespace Microcharts.Forms
{
    public class ChartView : SKCanvasView
    {
        /// <summary>
        /// Setting Chart does not repaint the view here, unlike Microcharts.Forms, whose bindable
        /// Chart property invalidates the surface on change.
        /// </summary>
        public Chart Chart { get; set; }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            Chart?.Draw(e.Surface.Canvas, e.Info.Width, e.Info.Height);
        }
    }
}
