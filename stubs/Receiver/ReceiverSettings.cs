// Stand-in for the GNSS receiver (a device): start-up settings (position, motion, identity and
// initial configuration), read from receiver.json.
using System.IO;
using System.Text.Json;

namespace Receiver;

public class ReceiverSettings
{
    public string Address { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 5017;
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double AltitudeMsl { get; set; }
    public double GeoidSeparation { get; set; }
    public double SpeedMs { get; set; }
    public double CourseDeg { get; set; }
    public string Serial { get; set; }
    public string Hardware { get; set; }
    public string Firmware { get; set; }
    public string Licence { get; set; }
    public int Mask { get; set; } = 5;
    public int MaxDiffAge { get; set; } = 60;
    public string Diff { get; set; } = "RTK";

    // Case-insensitive so a hand-edited file may spell keys as "port" or "PORT".
    public static ReceiverSettings Load(string path) =>
        JsonSerializer.Deserialize<ReceiverSettings>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new ReceiverSettings();
}
