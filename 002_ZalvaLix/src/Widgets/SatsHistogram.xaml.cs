/*
 * Draws a bar chart of satellite signal power, one bar per satellite, grouped by constellation.
 * Chart entries are built by walking the constellation types in a fixed order and appending each
 * enabled type's satellites through AddToList. The chart is rebuilt on the main thread when
 * Refresh is called, either through the static Refresher action or from a time-string refresh
 * notification. Those notifications are throttled to at most one rebuild per three seconds.
 */
using IxsatraSDK;
using static IxsatraSDK.MotorInterface;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using static IxsatraSDK.MotorInterface.Satellites;
using Entry = Microcharts.Entry;

namespace ZalvaLix.Widgets
{
    public partial class SatsHistogram : ContentView
    {
        /// <summary>
        /// Each new instance overwrites this, so it refreshes whichever instance was constructed
        /// last.
        /// </summary>
        public static Action Refresher;
        public Entry[] entrygenerator()
        {
            List<Entry> e = new List<Entry>();

            // Constellations always appear in this order, each only when its VisibleTypes flag is
            // set. If no flag is set, the result is an empty array.
            if (MotorInterface.Satellites.VisibleTypes[(int)SV.SVType.GPS])
            {
                AddToList(SV.SVType.GPS, SKColor.Parse("#196c8a"), ref e);
            }

            if (MotorInterface.Satellites.VisibleTypes[(int)SV.SVType.Glonass])
            {
                AddToList(SV.SVType.Glonass, SKColor.Parse("#770429"), ref e);
            }

            if (MotorInterface.Satellites.VisibleTypes[(int)SV.SVType.BDS])
            {
                AddToList(SV.SVType.BDS, SKColor.Parse("#a2611a"), ref e);
            }

            if (MotorInterface.Satellites.VisibleTypes[(int)SV.SVType.Galileo])
            {
                AddToList(SV.SVType.Galileo, SKColor.Parse("#421860"), ref e);
            }

            if (MotorInterface.Satellites.VisibleTypes[(int)SV.SVType.QZSS])
            {
                AddToList(SV.SVType.QZSS, SKColor.Parse("#107b7f"), ref e);
            }

            if (MotorInterface.Satellites.VisibleTypes[(int)SV.SVType.SBAS])
            {
                AddToList(SV.SVType.SBAS, SKColor.Parse("#a6a6a6"), ref e);
            }

            return e.ToArray();
        }
        private void AddToList(SV.SVType typer, SKColor color, ref List<Entry> output)
        {
            List<SV> foundsat = Singleton.SatellitesObject.SatsVisibleInfos(typer, 0);
            // Sorting by PRN puts the bars within one constellation in ascending number order.
            foundsat = foundsat.OrderBy(x => x.PRN).ToList();

            for (int e = 0; e < foundsat.Count; e++)
            {
                // Bar height is the satellite's Power, drawn against the chart's fixed 0 to 60
                // range. Untracked satellites keep their constellation colour but at alpha 127,
                // roughly half opacity.
                output.Add(new Entry(foundsat[e].Power)
                {
                    Label = foundsat[e].PRN.ToString(),
                    TextColor = SKColor.Parse("#FFFFFF"),
                    ValueLabel = foundsat[e].Power.ToString(),
                    Color = foundsat[e].Tracked ? color : color.WithAlpha(127),
                });
            }
        }
        public void Refresh()
        {
            // Chart and view properties are changed on the main thread. The label size drops from
            // the constructor's 30 to 24 on every refresh.
            Device.BeginInvokeOnMainThread(async () =>
            {
                chartView.Chart.Entries = entrygenerator();
                chartView.Chart.LabelTextSize = 24;
                // Each bar gets 40 units of width, so 12 satellites give a width of 480.
                chartView.WidthRequest = (chartView.Chart.Entries.Count() * 40);
                chartView.InvalidateSurface();
            });
        }
        DateTime lastrefresh = DateTime.Now;
        public SatsHistogram()
        {
            InitializeComponent();

            Refresher = new Action(() => { Refresh(); });

            chartView.Chart = new BarChart
            {
                Entries = entrygenerator(),
                BackgroundColor = SKColors.Transparent,
                MaxValue = 60,
                MinValue = 0
            };
            chartView.Chart.LabelTextSize = 30;
            chartView.WidthRequest = (chartView.Chart.Entries.Count() * 40);
            BindingContext = this;

            Singleton.RefreshEvent += Singleton_RefreshEvent;

        }

        private void Singleton_RefreshEvent(string Variable)
        {
            if (Variable == "CurrentTimeString")
            {
                // Only "CurrentTimeString" notifications count, and only after more than 3 seconds
                // since the last rebuild. Because lastrefresh starts at construction time, the
                // first rebuild here comes at least 3 seconds after creation.
                if (DateTime.Now.Subtract(lastrefresh).TotalSeconds > 3)
                {
                    lastrefresh = DateTime.Now;
                    Refresh();
                }
            }
        }
    }

}
