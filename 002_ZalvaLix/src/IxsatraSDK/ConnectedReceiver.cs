/*
 * Switches the data source. It closes any open port, replaces the shared position and satellite
 * objects, then either marks the internal GNSS as chosen or opens the named serial port and asks
 * the receiver for its identity. In both cases it tells the pages through RaiseRefresh.
 */
using System;
using System.Collections.Generic;
using Zaltatia.IO.Port;

namespace IxsatraSDK
{
    public partial class MotorInterface
    {
        /// <summary>
        /// Which source the app reads: "Internal GNSS", a paired receiver, or none ("").
        /// </summary>
        public class ConnectedReceiver
        {
            public string ConnectedReceiverString { get; private set; } = "";

            public List<string> AvailableDevices
            {
                get
                {
                    // Built again on each read, with the internal source always first.
                    var devices = new List<string> { "Internal GNSS" };
                    devices.AddRange(Singleton.Lister.SerialPortArray(""));
                    return devices;
                }
            }

            public void ConnectToDevice(string name)
            {
                Singleton.ClosePort();
                // What the last source said does not describe the new one.
                Singleton.PositionObject = new Position();
                Singleton.SatellitesObject = new Satellites();
                ConnectedReceiverString = "";
                if (name == "Internal GNSS")
                {
                    ConnectedReceiverString = name;
                }
                else
                {
                    try
                    {
                        var port = new PlateformSerialPort(name, 19200);
                        port.Open();
                        Singleton.Port = port;
                        // Set only after Open returns, so a failed connection leaves this empty
                        // and Port null.
                        ConnectedReceiverString = name;
                        // The replies come back through the clock's Read and are parsed by
                        // AboutManager.
                        Singleton.AboutManagerObject.Refresh();
                    }
                    catch (Exception ex)
                    {
                        Singleton.ShowAlert?.Invoke("Connection failed", name + ": " + ex.Message);
                    }
                }
                Singleton.RaiseRefresh("ConnectedReceiverString");
            }
        }
    }
}
