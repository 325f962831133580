// Stand-in for the GNSS receiver (a device): a fixed, synthetic sky whose satellites move slowly with
// the wall clock, plus the DOP computation for the satellites used in the fix.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Receiver;

// One satellite in view. Sys is the NMEA system id (1 GPS incl. SBAS, 2 GLONASS, 3 Galileo, 4 BeiDou,
// 5 QZSS); Id is the NMEA satellite id.
internal sealed record SatView(int Sys, int Id, bool Sbas, double El, double Az, int Snr, bool Used);

internal static class Sky
{
    const double Rad = Math.PI / 180;

    // Fixed list so every run shows the same satellites; SBAS 46/48 are PRN 133/135.
    static readonly (int Sys, bool Sbas, int[] Ids)[] Groups =
    {
        (1, false, new[] { 2, 5, 7, 9, 12, 13, 15, 18, 21, 24, 27, 30 }),
        (1, true, new[] { 46, 48 }),
        (2, false, new[] { 65, 66, 71, 72, 77, 78, 81, 88 }),
        (3, false, new[] { 2, 4, 9, 11, 19, 24, 30, 36 }),
        (4, false, new[] { 6, 11, 14, 19, 23, 28, 37, 43 }),
        (5, false, new[] { 2, 3, 7 }),
    };

    // Satellites in view at utc. Positions come from the wall clock (not from the server start)
    // so they keep moving and every client sees the same sky.
    public static List<SatView> InView(DateTime utc, int mask, bool[] systems)
    {
        double t = (utc - DateTime.UnixEpoch).TotalSeconds;
        double usedFrom = mask == 0 ? 0 : mask + 5;
        var list = new List<SatView>();
        var usedPerSys = new int[6];
        int i = 0;
        foreach (var g in Groups)
        {
            foreach (int id in g.Ids)
            {
                // Each satellite gets its own period and phase (golden angle spreads them evenly),
                // so at any time some are low and some high; elevation spans -10..85 degrees.
                // SBAS satellites are geostationary: they only wobble a little around the south.
                double wave = Math.Sin(2 * Math.PI * t / (2400 + 150 * i) + i * 2.39996);
                double el = g.Sbas ? 30 + 2 * wave : 37.5 + 47.5 * wave;
                double az = g.Sbas ? 180 + 15 * (id - 46) + 2 * wave : (i * 137.508 + (i % 2 == 0 ? 1 : -1) * (0.01 + 0.004 * (i % 5)) * t) % 360;
                i++;
                if (!systems[g.Sys] || el < mask || el < 0)
                    continue;
                bool used = el >= usedFrom && usedPerSys[g.Sys] < 12;
                usedPerSys[g.Sys] += used ? 1 : 0;
                list.Add(new SatView(g.Sys, id, g.Sbas, el, az < 0 ? az + 360 : az, (int)Math.Round(20 + 30 * Math.Sin(el * Rad)), used));
            }
        }
        return list;
    }

    // Least-squares DOPs over all used satellites (one common clock term). False when fewer than
    // four are used or the geometry is degenerate: no fix.
    public static bool Dop(List<SatView> sats, out double pdop, out double hdop, out double vdop)
    {
        pdop = hdop = vdop = 0;
        var used = sats.Where(s => s.Used).ToList();
        if (used.Count < 4)
            return false;
        var m = new double[4, 8];   // [HᵀH | I], reduced in place to [I | Q]
        foreach (var s in used)
        {
            double e = s.El * Rad, a = s.Az * Rad;
            double[] h = { -Math.Cos(e) * Math.Sin(a), -Math.Cos(e) * Math.Cos(a), -Math.Sin(e), 1 };
            for (int r = 0; r < 16; r++)
                m[r / 4, r % 4] += h[r / 4] * h[r % 4];
        }
        for (int r = 0; r < 4; r++)
            m[r, r + 4] = 1;
        // Gauss-Jordan; HᵀH is symmetric positive definite for usable geometry, so no pivoting.
        for (int col = 0; col < 4; col++)
        {
            double d = m[col, col];
            if (d < 1e-9)
                return false;
            for (int c = 0; c < 8; c++)
                m[col, c] /= d;
            for (int r = 0; r < 4; r++)
            {
                double f = m[r, col];
                for (int c = 0; r != col && c < 8; c++)
                    m[r, c] -= f * m[col, c];
            }
        }
        hdop = Math.Sqrt(m[0, 4] + m[1, 5]);
        vdop = Math.Sqrt(m[2, 6]);
        pdop = Math.Sqrt(m[0, 4] + m[1, 5] + m[2, 6]);
        return true;
    }
}
