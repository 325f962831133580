/*
 * Returns the names of paired Bluetooth devices whose names contain the filter, ignoring case, in
 * the order the adapter lists them, or an empty list when none match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Zaltatia.IO.Port;

namespace Zaltatia.IO.Port
{
    public class PlateformSerialPortLister : SerialPortLister
    {
        public override List<string> SerialPortArray(string filter)
        {
            List<string> devicesList = new List<string>();
            List<BluetoothDevice> mBtDevices = BluetoothAdapter.DefaultAdapter.BondedDevices.ToList();
            foreach (BluetoothDevice device in mBtDevices)
            {
                if (device.Name.ToLower().Contains(filter.ToLower()))
                    devicesList.Add(device.Name);
            }
            return devicesList;
        }
    }

}
