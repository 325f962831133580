using System;
using System.Globalization;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The clock shown in the time bar: the receiver's UTC while it reports one, else the
        /// phone's clock, in the chosen format, UTC or local.
        /// </summary>
        public class CurrentTime
        {
            // A receiver time older than this is no longer ticking with the receiver.
            static readonly TimeSpan Fresh = TimeSpan.FromSeconds(3);

            public string CurrentTimeString { get; private set; } = "";
            public string CurrentTimeSourceString { get; private set; } = "";

            internal void Update()
            {
                var position = Singleton.PositionObject;
                var settings = Singleton.SettingsObject;
                DateTime utc = DateTime.UtcNow;
                if (position.ReceiverUtc.HasValue && utc - position.ReceiverUtcReadAt < Fresh)
                {
                    utc = position.ReceiverUtc.Value + (utc - position.ReceiverUtcReadAt);
                    CurrentTimeSourceString = "Receiver";
                }
                else
                {
                    CurrentTimeSourceString = "Phone";
                }
                CurrentTimeString = (settings.TimeIsUTC ? utc : utc.ToLocalTime()).ToString(settings.TimeFormat, CultureInfo.InvariantCulture);
            }
        }
    }
}
