using System.Text;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// The receiver's identity and licence, from its replies to $JI and $JK.
        /// </summary>
        public class AboutManager
        {
            public string HardwareVersion { get; private set; } = "";
            public string FirmwareVersion { get; private set; } = "";
            public string SerialNumber { get; private set; } = "";
            public string LicenceNumber { get; private set; } = "";

            public void Refresh()
            {
                Singleton.SendToReceiver(Encoding.ASCII.GetBytes("$JI\r\n$JK\r\n"), false);
            }

            /// <summary>
            /// True when the line was one of the replies: "$>JI,serial,hardware,firmware" or
            /// "$>JK,licence".
            /// </summary>
            internal bool Parse(string line)
            {
                if (line.StartsWith("$>JI,"))
                {
                    string[] f = line.Split(',');
                    if (f.Length >= 4)
                    {
                        SerialNumber = f[1];
                        HardwareVersion = f[2];
                        FirmwareVersion = f[3];
                    }
                    return true;
                }
                if (line.StartsWith("$>JK,"))
                {
                    LicenceNumber = line.Substring(5);
                    return true;
                }
                return false;
            }
        }
    }
}
