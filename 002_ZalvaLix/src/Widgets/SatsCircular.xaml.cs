/*
 * Draws a set of stacked satellite sky plots with SkiaSharp: one handler paints a ringed
 * background, and six others each paint the satellites of one constellation. Each constellation
 * handler reads the visible-satellite list from the motor interface singleton and places every
 * satellite by azimuth and elevation through DrawSV. Redraws come from the singleton's refresh
 * event, throttled to at most one every three seconds, or from the static Refresher action. All
 * drawing sizes are derived from the shorter side of the canvas, so the plots scale with the view.
 */
using System;
using IxsatraSDK;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ZalvaLix.Widgets
{
    public partial class SatsCircular : ContentView
    {
        /// <summary>
        /// Static, so it holds the Refresh of whichever instance was constructed last; calling it
        /// redraws only that instance.
        /// </summary>
        public static Action Refresher;

        /// <summary>
        /// Timestamp of the last throttled redraw. It starts at construction time, so the first
        /// event-driven redraw happens only after more than three seconds have passed.
        /// </summary>
        DateTime lastrefresh = DateTime.Now;

        public SatsCircular()
        {
            InitializeComponent();

            BindingContext = this;

            MotorInterface.Singleton.RefreshEvent += Singleton_RefreshEvent;

            Refresher = () => {
                Refresh();
            };
        }

        /// <summary>
        /// Ignores every variable except "CurrentTimeString", so the plots update on the clock tick
        /// and not on each data change.
        /// </summary>
        void Singleton_RefreshEvent(string Variable)
        {
            if (Variable == "CurrentTimeString")
            {
                // Throttle: with a redraw at 10.0 s, events at 11.5 s and 13.0 s are dropped (1.5
                // s and 3.0 s elapsed), and one at 13.2 s redraws and resets the timestamp.
                if (DateTime.Now.Subtract(lastrefresh).TotalSeconds > 3)
                {
                    lastrefresh = DateTime.Now;

                    // The event can arrive off the UI thread, and surface invalidation has to run
                    // on the main thread.
                    Device.BeginInvokeOnMainThread(async () => {
                        Refresh();
                    });
                }
            }
        }

        /// <summary>
        /// Invalidating a surface makes its canvas raise its paint event again, which re-runs the
        /// matching constellation handler.
        /// </summary>
        void Refresh()
        {
            skyplotbds.InvalidateSurface();
            skyplotgps.InvalidateSurface();
            skyplotglonass.InvalidateSurface();
            skyplotgalileo.InvalidateSurface();
            skyplotqzss.InvalidateSurface();
            skyplotsbas.InvalidateSurface();
        }


        /// <summary>
        /// Paints only the static rings and crosshair with DrawBullseye and reads no satellite
        /// data.
        /// </summary>
        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            // Clearing to transparent lets the views drawn underneath show through.
            canvas.Clear();
            DrawBullseye(canvas, info);
        }

        void OnCanvasViewPaintSurfacegps(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            // If this constellation is switched off, the canvas is left cleared, so its satellites
            // disappear instead of freezing on screen.
            if (!MotorInterface.Satellites.VisibleTypes[(int)MotorInterface.Satellites.SV.SVType.GPS]) return;

            MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(MotorInterface.Satellites.SV.SVType.GPS, 0).ForEach(obj => {

                // Satellites that are tracked use the full constellation colour, and untracked
                // ones use the same colour at alpha 127 (about half opacity).
                if (obj.Tracked)
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#196c8a"), obj.Azimuth, obj.Elevation);
                }
                else
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#196c8a").WithAlpha(127), obj.Azimuth, obj.Elevation);
                }
            });
        }

        void OnCanvasViewPaintSurfaceglonass(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            if (!MotorInterface.Satellites.VisibleTypes[(int)MotorInterface.Satellites.SV.SVType.Glonass]) return;

            MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(MotorInterface.Satellites.SV.SVType.Glonass, 0).ForEach(obj => {
                if (obj.Tracked)
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#770429"), obj.Azimuth, obj.Elevation);
                }
                else
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#770429").WithAlpha(127), obj.Azimuth, obj.Elevation);
                }
            
            });
        }

        void OnCanvasViewPaintSurfacegalileo(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            if (!MotorInterface.Satellites.VisibleTypes[(int)MotorInterface.Satellites.SV.SVType.Galileo]) return;

            MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(MotorInterface.Satellites.SV.SVType.Galileo, 0).ForEach(obj => {
                if (obj.Tracked)
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#421860"), obj.Azimuth, obj.Elevation);
                }
                else
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#421860").WithAlpha(127), obj.Azimuth, obj.Elevation);
                }
            });
        }

        void OnCanvasViewPaintSurfacebds(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            if (!MotorInterface.Satellites.VisibleTypes[(int)MotorInterface.Satellites.SV.SVType.BDS]) return;

            MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(MotorInterface.Satellites.SV.SVType.BDS, 0).ForEach(obj => {
                if (obj.Tracked)
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#a2611a"), obj.Azimuth, obj.Elevation);
                }
                else
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#a2611a").WithAlpha(127), obj.Azimuth, obj.Elevation);
                }
            });
        }

        void OnCanvasViewPaintSurfaceqzss(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            if (!MotorInterface.Satellites.VisibleTypes[(int)MotorInterface.Satellites.SV.SVType.QZSS]) return;

            MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(MotorInterface.Satellites.SV.SVType.QZSS, 0).ForEach(obj => {
                if (obj.Tracked)
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#107b7f"), obj.Azimuth, obj.Elevation);
                }
                else
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#107b7f").WithAlpha(127), obj.Azimuth, obj.Elevation);
                }
            });
        }

        void OnCanvasViewPaintSurfacesbas(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var surface = args.Surface;
            var canvas = surface.Canvas;

            canvas.Clear();

            if (!MotorInterface.Satellites.VisibleTypes[(int)MotorInterface.Satellites.SV.SVType.SBAS]) return;

            MotorInterface.Singleton.SatellitesObject.SatsVisibleInfos(MotorInterface.Satellites.SV.SVType.SBAS, 0).ForEach(obj => {
                if (obj.Tracked)
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#a6a6a6"), obj.Azimuth, obj.Elevation);
                }
                else
                {
                    DrawSV(canvas, info, obj.PRN.ToString(), SKColor.Parse("#a6a6a6").WithAlpha(127), obj.Azimuth, obj.Elevation);
                }
            });
        }

        /// <summary>
        /// Draw a Satellite on the plotpanel
        /// </summary>
        /// <param name="canvas">Canvas to draw on</param>
        /// <param name="info">Panel Infos</param>
        /// <param name="prn">Satellite PRN Number</param>
        /// <param name="color">Color</param>
        public void DrawSV(SKCanvas canvas, SKImageInfo info, string prn, SKColor color, double azimuth, double elevation)
        {
            // d is the plot radius, half of the shorter side. r is the marker radius, one
            // thirtieth of that side, so for a 400x600 canvas d = 200 and r is about 13.3.
            var d = info.Height > info.Width ? info.Width / 2f : info.Height / 2f;
            var r = info.Height > info.Width ? info.Width / 30f : info.Height / 30f;

            // Subtracting 90 turns compass azimuth into a screen angle. On screen y grows
            // downward, so azimuth 0 (angle -90) points up and azimuth 90 (angle 0) points right.
            azimuth = azimuth - 90;
            // Distance from the centre grows as elevation falls: 90 (zenith) maps to the centre
            // and 0 (horizon) maps to the rim at d.
            elevation = 90 - elevation;
            // Wrapping into 0 to 360 leaves sine and cosine unchanged and only keeps the angle
            // positive.
            if (azimuth < 0) azimuth = azimuth + 360.0;

            var polarCirclePaint = new SKPaint
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = color,
                StrokeWidth = 0,
            };

            var polarTextPaint = new SKPaint
            {
                Style = SKPaintStyle.StrokeAndFill,
                Color = SKColors.White,
                TextSize = d / 10f,
                TextAlign = SKTextAlign.Center,
            };

            // Example on 400x600: azimuth 180 and elevation 45 give angle 90 and radius 45/90*200
            // = 100, so p = (0, 100) and the marker sits at (200, 400), below the centre.
            var p = xy.PopulateFromDegreeDiam(azimuth, elevation / 90 * d);
            // A white disc 10% larger than the marker is drawn first, leaving a white outline
            // around the coloured disc.
            canvas.DrawOval((float)p.x + info.Width / 2, (float)p.y + info.Height / 2, r * 1.1f, r * 1.1f, polarTextPaint);
            canvas.DrawOval((float)p.x + info.Width / 2, (float)p.y + info.Height / 2, r, r, polarCirclePaint);
            // DrawText places the baseline at y, so shifting it down by half the x-height centres
            // the label vertically on the marker.
            canvas.DrawText(prn, (float)p.x + info.Width / 2, (float)p.y + polarTextPaint.FontMetrics.XHeight / 2 + info.Height / 2, polarTextPaint);

        }

        /// <summary>
        /// Draw the plotting panel
        /// </summary>
        public void DrawBullseye(SKCanvas canvas, SKImageInfo info)
        {
            // Uses the same radius d as DrawSV, so the rings line up with satellite positions.
            var d = info.Height > info.Width ? info.Width / 2f : info.Height / 2f;

            var circlePaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.White.WithAlpha(127),
            };

            var linePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#2f4a5e"),
                StrokeWidth = d / 40f
            };

            // DrawOval takes radii. Under DrawSV's mapping, the rings at 3/4, 1/2 and 1/4 of d
            // mark elevations 22.5, 45 and 67.5 degrees.
            canvas.DrawOval(info.Width / 2, info.Height / 2, d, d, circlePaint);
            canvas.DrawOval(info.Width / 2, info.Height / 2, d / 4f * 3f, d / 4f * 3f, linePaint);
            canvas.DrawOval(info.Width / 2, info.Height / 2, d / 2, d / 2, linePaint);
            canvas.DrawOval(info.Width / 2, info.Height / 2, d / 4, d / 4, linePaint);

            // Horizontal crosshair across the full diameter through the centre. Width / 2 is
            // integer division, so for odd sizes the centre is rounded down.
            float x = info.Width / 2 - d;
            float x1 = info.Width / 2 + d;
            float y = info.Height / 2;
            canvas.DrawLine(x, y, x1, y, linePaint);

            // The variables are reused for the vertical line with swapped roles: x and x1 now hold
            // the top and bottom ends, and y holds the horizontal centre.
            x = info.Height / 2 - d;
            x1 = info.Height / 2 + d;
            y = info.Width / 2;

            canvas.DrawLine(y, x, y, x1, linePaint);
        }

        /// <summary>
        /// Small point holder used only to turn polar coordinates into canvas offsets from the plot
        /// centre.
        /// </summary>
        private class xy
        {
            public double x = 0;
            public double y = 0;
            /// <summary>
            /// Despite the parameter name, the value is used directly as a radius. An angle of 0
            /// gives (radius, 0), and with screen y pointing down, positive angles turn clockwise.
            /// </summary>
            public static xy PopulateFromDegreeDiam(double angle_in_degrees, double radius)
            {
                var xy = new xy();

                // degrees to radians
                // radians = (degrees / 180) *  π

                var angle_in_radian = (angle_in_degrees / 180.0) * Math.PI;
                xy.x = radius * Math.Cos(angle_in_radian);
                xy.y = radius * Math.Sin(angle_in_radian);

                return xy;
            }
        }


    }
}
