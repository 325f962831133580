/*
 * Serial port backed by a paired Bluetooth device. The constructor picks the device, and every
 * read, write, open and close goes to the shared SynelixSXBlueService.Instance socket.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using System.Linq;
using ZalvaLix.Droid.Services;

namespace Zaltatia.IO.Port
{
    public class PlateformSerialPort : SerialPort
    {
        private BluetoothDevice bluetoothDevice;

        public PlateformSerialPort(string portname, int baudrate) : base(portname, baudrate)
        {
            // Keeps the first bonded device whose name contains portname, ignoring case; e.g.
            // "sxblue" matches "SXBlue II". If nothing matches, the constructor throws, so an
            // instance always holds a device.
            List<BluetoothDevice> mBtDevices = BluetoothAdapter.DefaultAdapter.BondedDevices.ToList();
            foreach (BluetoothDevice device in mBtDevices)
            {
                if (device.Name.ToLower().Contains(portname.ToLower()))
                {
                    bluetoothDevice = device;
                    return;
                }
            }
            throw new Exception("Serial Port name don't exist");

        }

        /// <summary>
        /// State comes from the service rather than this object, so every instance reports the same
        /// socket.
        /// </summary>
        public override bool IsOpen => SynelixSXBlueService.Instance.IsBluetoothSocketOpen;
        public override int BytesToRead => SynelixSXBlueService.Instance.BluetoothSocketBytesToRead;
        public override byte[] ReadBuffer => SynelixSXBlueService.Instance.ReadBluetoothSocketBuffer;


        public override void Write(byte[] datas)
        {
            SynelixSXBlueService.Instance.WriteBluetoothSocket(datas);
        }

        public override void Open()
        {
            SynelixSXBlueService.Instance.OpenBluetoothSocket(bluetoothDevice);
        }

       

        public override void Close()
        {
            SynelixSXBlueService.Instance.CloseBluetoothSocket();
        }
    }
}
