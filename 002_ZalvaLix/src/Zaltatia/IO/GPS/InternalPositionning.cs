using System;

namespace Zaltatia.IO.GPS
{
    /// <summary>
    /// The phone's own positioning: its GNSS fix, and the mock location through which the
    /// receiver's fix is handed to other apps.
    /// </summary>
    public abstract class InternalPositionning
    {
        public class Position
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Altitude { get; set; }
            public double PrecisionInMeter { get; set; }
            public DateTime TimeOfFix { get; set; }
        }

        /// <summary>
        /// True hands the mock location the height above sea level, false the ellipsoidal height
        /// that a location's altitude normally holds.
        /// </summary>
        public bool OrthometricHeight { get; set; }

        public abstract bool MockLocationAllowed { get; }
        public abstract bool isMocked { get; }
        public abstract Position GetPosition { get; }
        public abstract void StartMock();
        public abstract void StopMock();
    }
}
