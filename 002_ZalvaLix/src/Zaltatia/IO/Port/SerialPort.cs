namespace Zaltatia.IO.Port
{
    /// <summary>
    /// A serial link to a receiver, whatever carries it on the platform.
    /// </summary>
    public abstract class SerialPort
    {
        protected SerialPort(string portname, int baudrate)
        {
        }

        public abstract bool IsOpen { get; }
        public abstract int BytesToRead { get; }
        /// <summary>
        /// The bytes waiting, taken out of the port.
        /// </summary>
        public abstract byte[] ReadBuffer { get; }
        public abstract void Write(byte[] datas);
        public abstract void Open();
        public abstract void Close();
    }
}
