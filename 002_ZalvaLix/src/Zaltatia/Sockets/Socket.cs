/*
 * Base class for a byte-stream connection that gathers incoming chunks into a lock-guarded buffer
 * and reports data, disconnects, new clients and completed connects through events. Subclasses
 * pass received bytes to TreatDatas, which appends them to the buffer, restarts the inactivity
 * timer and raises DatasReceivedEvent with only the new chunk. Readers drain the gathered bytes
 * through Buffer. Init must run before an inactivity timer exists; when the timer fires it calls
 * the virtual Disconnect, which subclasses override to close their transport before the base
 * raises DisconnectEvent. Static helpers test for private IPv4 addresses and resolve host names.
 */
using System;
using Timer = System.Timers.Timer;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Diagnostics;

namespace Zaltatia.Sockets
{
    public class Socket : IDisposable
    {
        public object FreeObject;
        bool Connected;
        public delegate void DatasReceived(Socket From, byte[] Message);
        public delegate void Disconnected(Socket From, string strReason);
        public delegate void NewSocketClient(Socket From);
        public delegate void ConnectedToHost(Socket From);

        public static bool isIPLocal(IPAddress ipaddress)
        {
            string[] ipBytes = ipaddress.ToString().Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            int[] addr = new int[] { int.Parse(ipBytes[0]), int.Parse(ipBytes[1]), int.Parse(ipBytes[2]), int.Parse(ipBytes[3]) };
            if (addr[0] == 10 || (addr[0] == 192 && addr[1] == 168) || (addr[0] == 172 && addr[1] >= 16 && addr[1] <= 31))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same test applied to a string. Input with fewer than four dotted parts throws on
        /// indexing, and a non-numeric part throws from int.Parse.
        /// </summary>
        public static bool isIPLocal(string ipaddress)
        {
            string[] ipBytes = ipaddress.ToString().Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            int[] addr = new int[] { int.Parse(ipBytes[0]), int.Parse(ipBytes[1]), int.Parse(ipBytes[2]), int.Parse(ipBytes[3]) };
            if (addr[0] == 10 || (addr[0] == 192 && addr[1] == 168) || (addr[0] == 172 && addr[1] >= 16 && addr[1] <= 31))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks one of the returned addresses at random, seeded from the current millisecond, so
        /// repeated calls can spread over several addresses. It returns null only when the lookup
        /// gives an empty list.
        /// </summary>
        public static IPAddress ResolveDNS(string DNS)
        {
            IPAddress[] hosts = Dns.GetHostAddresses(DNS);
            if (hosts.Length >= 1)
            {
                Random r = new Random(DateTime.Now.Millisecond);
                int selectedaddress = r.Next(hosts.Length);
                return hosts[selectedaddress];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Both accessors read EndPoint, which the base returns as null, so they need a subclass
        /// that overrides it with a real endpoint; otherwise they throw NullReferenceException.
        /// </summary>
        public string GetAddress()
        {
            return EndPoint.Address.ToString();
        }

        public int GetPort()
        {
            return EndPoint.Port;
        }
        protected byte[] m_Buffer = new byte[] { };
        readonly object m_BufferLock = new object();
        /// <summary>
        /// Draining read: returns a copy of everything gathered so far and empties the buffer in
        /// one locked step. Bytes appended by TreatDatas on another thread therefore land either in
        /// this result or in the next read, and are never lost between the copy and the reset.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                lock (m_BufferLock)
                {
                    byte[] result = (byte[])m_Buffer.Clone();
                    m_Buffer = new byte[] { };
                    return result;
                }
            }
        }



        /// <summary>
        /// Searches the buffer for value, stepping back after a partial match. For buffer "aab" and
        /// value "ab": the mismatch at index 1 resets the search to index 1, which then matches
        /// "ab". If value is empty and the buffer is not, value[0] throws. The search runs on the
        /// buffer as it is when called, since arriving data or a read replaces the array.
        /// </summary>
        public bool existInBuffer(byte[] value)
        {
            byte[] buffer = m_Buffer;
            int valuePos = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == value[valuePos])
                {
                    valuePos++;
                }
                else if (valuePos != 0)
                {
                    i -= valuePos;
                    valuePos = 0;
                }

                if (valuePos == value.Length)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the length without taking the lock, so the value is a snapshot that arriving data
        /// or a Buffer read can change right after.
        /// </summary>
        public int BufferLength
        {
            get
            {
                return m_Buffer.Length;
            }


        }

        public event DatasReceived DatasReceivedEvent;
        public event NewSocketClient NewSocketClientEvent;
        public event Disconnected DisconnectEvent;
        public event ConnectedToHost ConnectedToHostEvent;
        /// <summary>
        /// Null in the base; GetAddress, GetPort and callers depend on a subclass overriding it.
        /// </summary>
        public virtual IPEndPoint EndPoint { get { return null; } }

        /// <summary>
        /// A fresh GUID for each instance, written to the console when the inactivity timer fires.
        /// </summary>
        public string UniqueID = Guid.NewGuid().ToString();
        /// <summary>
        /// Leaves Init uncalled, so no inactivity timer exists until a subclass calls Init itself.
        /// </summary>
        protected Socket()
        {

        }

        public Socket(TimeSpan Inactivity_TimeOut)
        {
            Init(Inactivity_TimeOut);
        }

        System.Diagnostics.Stopwatch m_lastCommunication;
        System.Timers.Timer m_inactivitytimer;

        /// <summary>
        /// Can be called again: any earlier timer is stopped and disposed first, so a later call
        /// replaces the timeout rather than adding a second one. TimeSpan.MaxValue means no timer.
        /// Elapsed runs on a thread-pool thread and, with AutoReset left at its default of true,
        /// keeps firing each interval; RaiseDisconnect reports only the first of these.
        /// </summary>
        protected void Init(TimeSpan Inactivity_TimeOut)
        {
            m_lastCommunication = System.Diagnostics.Stopwatch.StartNew();
            if (m_inactivitytimer != null)
            {
                m_inactivitytimer.Stop();
                m_inactivitytimer.Dispose();
                m_inactivitytimer = null;
            }
            if (Inactivity_TimeOut != TimeSpan.MaxValue)
            {
                // System.Timers.Timer rejects intervals above Int32.MaxValue milliseconds, so
                // apart from TimeSpan.MaxValue only spans up to about 24.8 days can be used here.
                m_inactivitytimer = new System.Timers.Timer(Inactivity_TimeOut.TotalMilliseconds);
                m_inactivitytimer.Elapsed += (sender, e) =>
                {
                    System.Console.WriteLine("Inactivity " + UniqueID);
                    this.Disconnect(this, null, "Inactivity Timeout");
                };
                m_inactivitytimer.Start();
            }
        }
        /// <summary>
        /// Example: 3 buffered bytes plus a 2-byte Message give a 5-byte array with the old bytes
        /// first. The append happens under the lock so it cannot interleave with a draining Buffer
        /// read. The event then runs outside the lock and receives only the new chunk.
        /// </summary>
        protected virtual void TreatDatas(byte[] Message)
        {
            lock (m_BufferLock)
            {
                byte[] tmp = new byte[Message.Length + m_Buffer.Length];
                System.Buffer.BlockCopy(m_Buffer, 0, tmp, 0, m_Buffer.Length);
                System.Buffer.BlockCopy(Message, 0, tmp, m_Buffer.Length, Message.Length);
                m_Buffer = tmp;
            }
            // Stopping and then starting the timer resets its countdown, so the timeout counts
            // from the latest received data. Sending does not reset it.
            if (m_inactivitytimer != null)
            {
                m_inactivitytimer.Stop();
                m_inactivitytimer.Start();
            }

            if (DatasReceivedEvent != null)
            {
                DatasReceivedEvent(this, Message);
            }
        }

        /// <summary>
        /// The base version only raises the event. Overrides close their transport first and then
        /// call this.
        /// </summary>
        public virtual void Disconnect(Socket From, Action CallBack, string strReason)
        {
            RaiseDisconnect(From, strReason);
        }

        /// <summary>
        /// Both Send overloads do nothing here; subclasses supply the transport.
        /// </summary>
        public virtual void Send(byte[] Message, Action<Socket> CallBack)
        {

        }
        public virtual void Send(byte[] Message)
        {

        }

        protected void RaiseNewSocketClient(Socket From)
        {
            if (NewSocketClientEvent != null)
            {
                NewSocketClientEvent(From);
            }
        }

        protected void RaiseConnectedToHost(Socket From)
        {
            // Clearing the flag lets a later disconnect of a reconnected socket be reported again.
            alreadydisconnect = false;
            if (ConnectedToHostEvent != null)
            {
                ConnectedToHostEvent(From);
            }
        }

        protected bool alreadydisconnect = false;
        /// <summary>
        /// Raises DisconnectEvent at most once per connection. Later calls, whether from the timer,
        /// a failed send or a read error, are ignored until RaiseConnectedToHost clears the flag.
        /// </summary>
        protected void RaiseDisconnect(Socket From, string strReason)
        {
            if (!alreadydisconnect)
            {
                alreadydisconnect = true;
                if (DisconnectEvent != null)
                {
                    DisconnectEvent(From, strReason);
                }
            }
        }


        /// <summary>
        /// Disconnect runs first, while handlers are still attached, so they hear the "Disposed"
        /// reason unless a disconnect was already reported. Only then are all handlers cleared, so
        /// no event reaches former subscribers.
        /// </summary>
        public virtual void Dispose()
        {
            Disconnect(this, null, "Disposed");
            if (m_inactivitytimer != null)
            {
                m_inactivitytimer.Stop();
                m_inactivitytimer.Dispose();
            }
            DatasReceivedEvent = null;
            NewSocketClientEvent = null;
            DisconnectEvent = null;
            ConnectedToHostEvent = null;
        }
    }
}
