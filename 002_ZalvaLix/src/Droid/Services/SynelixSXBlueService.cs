using System;
using Android.Bluetooth;
using Android.Runtime;
using Java.Util;

namespace ZalvaLix.Droid.Services
{
    /// <summary>
    /// Holds the one Bluetooth serial link to the receiver; every port object goes through it.
    /// </summary>
    public class SynelixSXBlueService
    {
        public static SynelixSXBlueService Instance { get; } = new SynelixSXBlueService();

        // The well-known Serial Port Profile service, which receivers expose over RFCOMM.
        static readonly UUID SerialPortProfile = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        BluetoothSocket socket;

        public void OpenBluetoothSocket(BluetoothDevice device)
        {
            CloseBluetoothSocket();
            var newsocket = device.CreateRfcommSocketToServiceRecord(SerialPortProfile);
            newsocket.Connect();
            socket = newsocket;
        }

        public bool IsBluetoothSocketOpen => socket != null && socket.IsConnected;

        public int BluetoothSocketBytesToRead => socket == null ? 0 : ((InputStreamInvoker)socket.InputStream).BaseInputStream.Available();

        /// <summary>
        /// The bytes waiting now; empty when none, so a read never blocks the clock.
        /// </summary>
        public byte[] ReadBluetoothSocketBuffer
        {
            get
            {
                int count = BluetoothSocketBytesToRead;
                byte[] buffer = new byte[count];
                int read = 0;
                while (read < count)
                    read += socket.InputStream.Read(buffer, read, count - read);
                return buffer;
            }
        }

        public void WriteBluetoothSocket(byte[] datas)
        {
            socket.OutputStream.Write(datas, 0, datas.Length);
        }

        public void CloseBluetoothSocket()
        {
            socket?.Close();
            socket = null;
        }
    }
}
