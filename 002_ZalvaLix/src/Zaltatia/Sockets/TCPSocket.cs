/*
 * A TCP connection in one of two modes, built on Socket. As a client it resolves a host, connects
 * asynchronously and, once connected, raises ConnectedToHostEvent and starts a read loop. As a
 * listener it accepts connections on all interfaces and wraps each one in a new TCPSocket, which
 * is announced through NewSocketClientEvent and then starts reading. A non-null tcplistener marks
 * listener mode: Send returns at once and ConnectCallback accepts instead of reading. The read
 * loop hands each chunk of up to 4096 bytes to TreatDatas, and read errors, failed connects and
 * sends on a dead socket raise a disconnect and dispose the object.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace Zaltatia.Sockets
{
    public class TCPSocket : Socket
    {
        TcpListener tcplistener = null;
        TcpClient tcpclient = null;
        /// <summary>
        /// The endpoint chosen by BeginConnect. EndPoint returns it when the live client has no
        /// remote endpoint, such as before the connect completes or after Disconnect. It stays null
        /// for listener and accepted sockets.
        /// </summary>
        IPEndPoint hidcatchpoint = null;
        /// <summary>
        /// Shared by all instances: GetLocalIP overwrites it on a match and otherwise returns
        /// whatever an earlier call left there, which starts out empty.
        /// </summary>
        static string LocalUrl = "";
        string Hostname;
        int Port;
        /// <summary>
        /// Set only by BeginConnect; it tells ConnectCallback that an async connect must be
        /// completed with EndConnect.
        /// </summary>
        bool isBeginConnect = false;
        bool isaClient = false;
        NetworkStream stream;

        /// <summary>
        /// Scans Wi-Fi and Ethernet interfaces that are up for IPv4 addresses, skipping one fixed
        /// address. Each match overwrites LocalUrl, so the last one found wins. A match on the
        /// interface named enp3s0 stops the scan of that interface's addresses, but the break
        /// leaves only the inner loop, so a later interface can still overwrite the result.
        /// </summary>
        static private string GetLocalIP()
        {

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up && (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.Address.ToString() != "172.25.25.1")
                        {
                            LocalUrl = ip.Address.ToString();
                            if (networkInterface.Name.Equals("enp3s0",StringComparison.OrdinalIgnoreCase))
                            {
                                break;
                            }
                        }
                    }
            }
            return LocalUrl;
        }

        /// <summary>
        /// Prefers the live remote endpoint. It falls back to hidcatchpoint when the client, its
        /// socket or the remote endpoint is null, or when reading them throws, as happens after the
        /// socket is closed.
        /// </summary>
        public override IPEndPoint EndPoint
        {
            get
            {
                try
                {
                    if (tcpclient == null || tcpclient.Client == null || tcpclient.Client.RemoteEndPoint == null)
                    {
                        return hidcatchpoint;
                    }
                    else
                    {

                        return (IPEndPoint)tcpclient.Client.RemoteEndPoint;
                    }
                }
                catch
                {
                    return hidcatchpoint;
                }
            }
        }

        /// <summary>
        /// Inactivity timeout handed to each accepted client. The default of Int32.MaxValue ms,
        /// about 24.8 days, is replaced in BeginAcceptTcpClient.
        /// </summary>
        private TimeSpan ListenerTimeSpanInactivity = new TimeSpan(0, 0, 0, 0, Int32.MaxValue);
        /// <summary>
        /// Serialises the closing of the client and listener in Disconnect, which the timer thread,
        /// read callbacks and callers can all reach.
        /// </summary>
        readonly object _lockTcpClient = new object();

        /// <summary>
        /// Wraps an accepted TcpClient. The base constructor starts this connection's own
        /// inactivity timer, and the stream is taken at once so Send works before BeginRead runs.
        /// </summary>
        private TCPSocket(TcpClient source, TimeSpan Inactivity, bool isClient) : base(Inactivity)
        {
            isaClient = isClient;
            tcpclient = source;
            stream = source.GetStream();
        }

        /// <summary>
        /// Connects after 500 ms on a background thread. An exception there, such as a failed DNS
        /// lookup, is raised as a disconnect, so the owner learns that no connection will come.
        /// </summary>
        public TCPSocket(string Hostname, int Port, TimeSpan Inactivity) : base(Inactivity)
        {
            isaClient = true;
            (new Thread(() => {
                // Events from the connect attempt come only after this pause, so handlers attached
                // right after construction still receive them.
                Thread.Sleep(500);
                try
                {
                    System.Console.WriteLine("Begin connect");
                    BeginConnect(Hostname, Port, Inactivity);
                }
                catch (Exception ex)
                {
                    this.RaiseDisconnect(this, "BeginConnect() - Error: " + ex.Message);
                    this.Dispose();
                }
            })).Start();
        }

        /// <summary>
        /// Listener mode. The TcpClient created here is never connected, so IsConnected reports
        /// false for a listener. Listening starts 500 ms later on a separate thread.
        /// </summary>
        public TCPSocket(int port, TimeSpan Inactivity) : base(Inactivity)
        {
            isaClient = false;
            tcpclient = new TcpClient();
            string localIP = GetLocalIP();
            (new Thread(() =>
            {
                Thread.Sleep(500);
                BeginAcceptTcpClient(port, Inactivity);
            })).Start();
        }

        /// <summary>
        /// Starts the read loop on a client that is already connected, as for accepted sockets.
        /// With no listener and a null IAsyncResult, ConnectCallback skips EndConnect and does not
        /// raise ConnectedToHostEvent.
        /// </summary>
        public void BeginRead()
        {
            ConnectCallback(null);
        }

        /// <summary>
        /// Replaces the constructor's inactivity timer with one of Int32.MaxValue ms, so an idle
        /// listener is not disconnected for about 24.8 days, and keeps the requested timeout for
        /// the clients it accepts. It binds every interface on the port with a backlog of 256
        /// pending connections, and each accept completes in ConnectCallback.
        /// </summary>
        public void BeginAcceptTcpClient(int port, TimeSpan Inactivty)
        {
            Init(new TimeSpan(0, 0, 0, 0, Int32.MaxValue));
            ListenerTimeSpanInactivity = Inactivty;
            tcplistener = new TcpListener(IPAddress.Any, port);
            tcplistener.Start(256);
            tcplistener.BeginAcceptTcpClient(ConnectCallback, tcplistener);
        }

        /// <summary>
        /// Init runs again here and replaces the constructor's timer, so the inactivity countdown
        /// starts with the connect attempt. The 1000 ms send and receive timeouts apply to blocking
        /// calls such as the Write in Send, not to the asynchronous ones.
        /// </summary>
        public void BeginConnect(string hostname, int port, TimeSpan Inactivity)
        {
            Init(Inactivity);
            tcpclient = new TcpClient();
            string localIP = GetLocalIP();
            System.Console.WriteLine("Connecting1 to : " + hostname);
            tcpclient.SendTimeout = 1000;
            tcpclient.ReceiveTimeout = 1000;
            // If no address comes back, the endpoint is never set and the Hostname line throws,
            // which the constructor's thread reports as a disconnect.
            IPAddress[] hosts = Dns.GetHostAddresses(hostname);
            // Picks one resolved address at random, seeded from the current millisecond.
            Random r = new Random(DateTime.Now.Millisecond);
            int selectedaddress = r.Next(hosts.Length);
            try
            {
                hidcatchpoint = new IPEndPoint(hosts[selectedaddress], port);
            }
            catch (Exception)
            {
            }
            // Hostname becomes the chosen address as text, so the connect goes to that exact
            // address without a second lookup.
            Hostname = hidcatchpoint.Address.ToString();
            Port = port;
            isBeginConnect = true;
            System.Console.WriteLine("Connecting to : " + Hostname);
            tcpclient.BeginConnect(Hostname, port, ConnectCallback, null);
        }

        /// <summary>
        /// Closes the stream and client under the lock, ignoring close errors, and nulls tcpclient
        /// so IsConnected is false from then on; the base call then raises DisconnectEvent once. A
        /// second call only stops the listener again, since tcpclient is already null and the event
        /// flag is set.
        /// </summary>
        public override void Disconnect(Socket From, Action CallBack, string strReason)
        {

            lock (_lockTcpClient)
            {
                if (tcpclient != null)
                {
                    try
                    {
                        if (stream != null)
                        {
                            stream.Close();
                        }
                        tcpclient.Close();
                    }
                    catch
                    {
                    }
                    tcpclient = null;
                }
                // A listening socket also gives its port back and ends its pending accept.
                if (tcplistener != null)
                {
                    tcplistener.Stop();
                }
            }

            base.Disconnect(From, CallBack, strReason);
        }

        /// <summary>
        /// Overloads that disconnect with a fixed or given reason, passing this socket as the
        /// source.
        /// </summary>
        public void Disconnect()
        {
            Disconnect("Disconnect() called");
        }

        public void Disconnect(string strReason)
        {
            Disconnect(this, null, strReason);
        }

        /// <summary>
        /// A listener cannot send and returns without error. On a dead connection it raises a
        /// disconnect and disposes, which also clears every handler.
        /// </summary>
        public override void Send(byte[] Message, Action<Socket> CallBack)
        {
            if (tcplistener != null)
            {
                return;
            }

            if (!IsConnected())
            {
                this.RaiseDisconnect(this, "Send() - Async - Socket not connected");
                this.Dispose();
                return;
            }
            tcpclient.SendBufferSize = Message.Length;
            AsyncCallback handleWrite = null;
            // Completes the write and then calls CallBack whether or not EndWrite threw, so the
            // callback signals that the write finished, not that it succeeded.
            handleWrite = delegate (IAsyncResult ar2)
            {
                try
                {
                    var ns = (NetworkStream)ar2.AsyncState;
                    if (ns != null)
                    {
                        ns.EndWrite(ar2);
                    }
                }
                catch (System.Exception)
                {
                }

                if (CallBack != null)
                {
                    CallBack(this);
                }
            };
            stream.BeginWrite(Message, 0, Message.Length, handleWrite, stream);
        }

        /// <summary>
        /// Blocking send: empty messages are skipped, and a write that fails or runs past
        /// SendTimeout throws to the caller, since nothing here catches it.
        /// </summary>
        public override void Send(byte[] Message)
        {
            if (tcplistener != null)
            {
                return;
            }

            if (!IsConnected())
            {
                this.RaiseDisconnect(this, "Send() - Socket not connected");
                this.Dispose();
                return;
            }
            if (Message.Length > 0)
            {
                tcpclient.SendBufferSize = Message.Length;
                stream.Write(Message, 0, Message.Length);
            }
        }

        /// <summary>
        /// Needs a client object and a socket that passes SocketConnected's poll; after Disconnect
        /// the null client makes this false.
        /// </summary>
        public bool IsConnected()
        {
            return tcpclient != null && SocketConnected(tcpclient.Client);
        }

        /// <summary>
        /// Completion handler for three cases, chosen by state: a listener accepts, a connected
        /// client starts reading, and a client whose connect failed reports it.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            if (tcplistener != null)
            {
                TCPSocket newtcpsocket = null;
                try
                {
                    // The next accept is queued before this one is finished, so a failure in
                    // EndAcceptTcpClient or in setting up this client does not stop accepting.
                    // After Stop these calls throw, and the catch ends the accept chain without a
                    // report.
                    tcplistener.BeginAcceptTcpClient(ConnectCallback, tcplistener);
                    TcpClient tcpclient = tcplistener.EndAcceptTcpClient(ar);
                    newtcpsocket = new TCPSocket(tcpclient, ListenerTimeSpanInactivity, false);
                    // The new socket is announced before its read loop starts, so handlers
                    // attached during NewSocketClientEvent see its first data.
                    RaiseNewSocketClient(newtcpsocket);
                    newtcpsocket.BeginRead();
                }
                catch
                {
                }
            }
            else if (IsConnected())
            {
                try
                {
                    // Only an async connect needs EndConnect; BeginRead passes a null result for
                    // accepted sockets.
                    if (isBeginConnect)
                    {
                        tcpclient.EndConnect(ar);
                    }
                }
                catch
                {

                }
                // One 4096-byte buffer serves the whole loop. It can be reused because at most one
                // read is pending at a time and each chunk is copied out before the next read.
                var buffer = new byte[4096];
                AsyncCallback handleRead = null;
                handleRead = delegate (IAsyncResult ar2)
                {
                    try
                    {
                        int bytes;
                        bytes = stream.EndRead(ar2);
                        // Example: a 6000-byte message may arrive as chunks of 4096 and 1904
                        // bytes, each passed on separately to TreatDatas and DatasReceivedEvent.
                        if (bytes > 0)
                        {
                            var output = new byte[bytes];
                            Array.Copy(buffer, output, bytes);

                            // Each chunk is handled before the next read starts, so chunks are
                            // handled one at a time and in the order they arrived.
                            this.TreatDatas(output);
                            stream.BeginRead(buffer, 0, 4096, handleRead, tcpclient);
                        }
                        else
                        {
                            // A zero-byte read becomes a disconnect only if the poll also finds
                            // the socket gone; otherwise no further read is started.
                            if (!IsConnected())
                            {
                                this.RaiseDisconnect(this, "BeginRead Callback() - Socket not connected");
                                this.Dispose();
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception ends the connection with this reason, including one thrown
                        // by a DatasReceivedEvent handler inside TreatDatas.
                        this.RaiseDisconnect(this, "BeginRead Callback() - Error: " + ex.ToString());
                        this.Dispose();
                        // client disconnected. naughty!
                    }
                };
                // The stream is fetched again so the loop reads from the client that just
                // connected.
                stream = tcpclient.GetStream();
                stream.BeginRead(buffer, 0, 4096, handleRead, tcpclient);
                // A non-null result means an async connect completed, so only client connects
                // raise ConnectedToHostEvent, which also re-arms disconnect reporting.
                if (ar != null)
                {
                    RaiseConnectedToHost(this);
                }
            }
            else if (isBeginConnect)
            {
                // A refused or timed-out connect ends here; its owner is told no connection came.
                try
                {
                    tcpclient.EndConnect(ar);
                }
                catch
                {
                }
                this.RaiseDisconnect(this, "ConnectCallback() - Connect failed");
                this.Dispose();
            }
        }

        /// <summary>
        /// Poll with a 1000-microsecond wait reports readable when data is waiting or the peer has
        /// closed, so readable with nothing available means closed. A closed peer gives true and 0,
        /// which returns false. An idle open connection gives a false poll and returns true.
        /// Waiting data gives true and a positive count, which also returns true. Any exception
        /// counts as disconnected.
        /// </summary>
        private bool SocketConnected(System.Net.Sockets.Socket s)
        {
            try
            {
                if (s == null || !s.Connected)
                {
                    return false;
                }
                else
                {
                    bool part1 = s.Poll(1000, SelectMode.SelectRead);
                    bool part2 = (s.Available == 0);
                    if ((part1 && part2))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
