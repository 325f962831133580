/*
 * Holds six alert choices as text, saves the whole object to alerts.json through Store whenever
 * one changes, and compares each new fix against them. Check gets the current Position and the
 * count of visible satellites, turns each non-Off choice into a number with Threshold, and gives
 * Evaluate a crossed flag for each alert. Evaluate keeps the set of raised names and shows a
 * dialog and a local notification only when a value goes from within its threshold to past it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// Thresholds of the Alerts page, kept in alerts.json and checked on each fix. An alert is
        /// raised once when a value crosses its threshold, and again only after it came back.
        /// </summary>
        public class AlertManager
        {
            const string FileName = "alerts.json";

            string differential = "Off", threeDRms = "Off", hrms = "Off", pdop = "Off", svVisible = "Off", diffAge = "Off";

            /// <summary>
            /// Each setter goes through Changed, so one edit on the page saves every choice.
            /// </summary>
            public string Differential { get { return differential; } set { differential = value; Changed(); } }
            public string _3dRMS { get { return threeDRms; } set { threeDRms = value; Changed(); } }
            public string HRMS { get { return hrms; } set { hrms = value; Changed(); } }
            public string PDOP { get { return pdop; } set { pdop = value; Changed(); } }
            public string SVVisible { get { return svVisible; } set { svVisible = value; Changed(); } }
            public string DiffAge { get { return diffAge; } set { diffAge = value; Changed(); } }

            // The alerts now raised, by name, so each crossing alerts once.
            readonly HashSet<string> raised = new HashSet<string>();
            bool loading;

            public AlertManager()
            {
                // While loading is true, Changed does nothing, so values set during Store.Load
                // neither clear raised nor write the file back.
                loading = true;
                Store.Load(FileName, this);
                loading = false;
            }

            void Changed()
            {
                if (loading)
                    return;
                // Clearing lets an alert whose threshold was just changed fire again on the next
                // fix if the value is still past it.
                lock (raised)
                    raised.Clear();
                Store.Save(FileName, this);
            }

            /// <summary>
            /// "2.5cm", "1m", "5sec", "1min" or a plain number, in metres, seconds or units.
            /// </summary>
            static double Threshold(string choice)
            {
                double scale = 1;
                string number = choice;
                // "cm" is tested before "m" because "2.5cm" also ends with "m". For example,
                // "2.5cm" gives number "2.5" and scale 0.01, which is 0.025, and "1min" gives 60.
                foreach (var unit in new[] { Tuple.Create("cm", 0.01), Tuple.Create("min", 60.0), Tuple.Create("sec", 1.0), Tuple.Create("m", 1.0) })
                    if (choice.EndsWith(unit.Item1))
                    {
                        number = choice.Substring(0, choice.Length - unit.Item1.Length);
                        scale = unit.Item2;
                        break;
                    }
                // Text that is not a number, with or without a listed unit, makes double.Parse
                // throw. "Off" never reaches this line because Check tests for it first.
                return double.Parse(number, CultureInfo.InvariantCulture) * scale;
            }

            /// <summary>
            /// Whether the fix type is worse than the Differential choice asks for.
            /// </summary>
            static bool DifferentialLacking(string choice, int quality)
            {
                // Each choice accepts fewer quality codes than the one before: 2, 4 or 5; then 4
                // or 5; then only 4. "Off" and any other text return false.
                switch (choice)
                {
                    case "Any DGNSS": return quality != 2 && quality != 4 && quality != 5;
                    case "RTK Fixed/Float": return quality != 4 && quality != 5;
                    case "RTK Float": return quality != 4;
                }
                return false;
            }

            internal void Check(Position position, int visible)
            {
                Evaluate("Differential", differential, DifferentialLacking(differential, position.Quality), "Fix type " + position.PositionType);
                Evaluate("3D RMS", threeDRms, threeDRms != "Off" && position._3DAccuracy > Threshold(threeDRms), position.FormatDistance(position._3DAccuracy));
                Evaluate("Horizontal RMS", hrms, hrms != "Off" && position.HRMS > Threshold(hrms), position.FormatDistance(position.HRMS));
                Evaluate("PDOP", pdop, pdop != "Off" && position.PDOP > Threshold(pdop), position.PDOP.ToString("0.0", CultureInfo.InvariantCulture));
                // Unlike the others, this alert fires when the count falls below the threshold.
                Evaluate("Satellites Visible", svVisible, svVisible != "Off" && visible < Threshold(svVisible), visible.ToString());
                // A DiffAge at or above Position.NoDiffAge is shown as "none" instead of seconds.
                Evaluate("Differential Age", diffAge, diffAge != "Off" && position.DiffAge > Threshold(diffAge), position.DiffAge >= Position.NoDiffAge ? "none" : position.DiffAge.ToString("0.0", CultureInfo.InvariantCulture) + " s");
            }

            void Evaluate(string name, string choice, bool crossed, string value)
            {
                lock (raised)
                {
                    // Once the value is back within its threshold the name is dropped, so the next
                    // crossing alerts again.
                    if (!crossed)
                    {
                        raised.Remove(name);
                        return;
                    }
                    // Add returns false when the name is already raised, so a value that stays
                    // past its threshold alerts only once.
                    if (!raised.Add(name))
                        return;
                }
                string title = "Alert: " + name;
                // For example, name "PDOP", value "4.2" and choice "3" give "PDOP 4.2 (threshold
                // 3)".
                string text = name + " " + value + " (threshold " + choice + ")";
                Singleton.ShowAlert?.Invoke(title, text);
                new Zaltatia.Notifications.PlateformLocalNotificator().CallNotification(title, text);
            }
        }
    }
}
