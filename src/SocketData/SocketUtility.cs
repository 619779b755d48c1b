/*
 * Wraps one TCP endpoint for exchanging SocketData messages, either as a client built from a
 * server endpoint and opened with Connect, or as a server built from a port and started with
 * Listen. Connect stores the client's NetworkStream in shared state that NetStream and Disconnect
 * read. The static Send and Receive work on any NetworkStream and frame each message as a 4-byte
 * length followed by SOAP bytes. Receive limits which types deserialization may create through a
 * private binder.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;

namespace priteNo
{
    public class SocketUtility
    {
        private IPEndPoint _serverIEP;
        private TcpClient _tcpClient;
        private TcpListener _tcpListener;
        private int _listenPort;
        private NetworkStream ns;

        public SocketUtility(IPEndPoint serverIEP)
        {
            _serverIEP = serverIEP;
        }

        public SocketUtility(int listenPort)
        {
            _listenPort = listenPort;
        }

        /// <summary>
        /// Binds to all local interfaces on _listenPort and starts listening. Any failure, such as
        /// a port already in use, is swallowed and reported only as false. Accepting clients is
        /// done by callers through TcpListen.
        /// </summary>
        public bool Listen()
        {
            bool bl = false;
            try
            {
                _tcpListener = new TcpListener(IPAddress.Any, _listenPort);
                _tcpListener.Start();
                bl = true;
            }
            catch
            {
                bl = false;
            }
            return bl;
        }

        /// <summary>
        /// Creates a new TcpClient on each call and replaces the stored one. ns is assigned only
        /// after a successful connect, and any exception yields false.
        /// </summary>
        public bool Connect()
        {
            bool bl = false;
            _tcpClient = new TcpClient();
            try
            {
                _tcpClient.Connect(_serverIEP);
                ns = _tcpClient.GetStream();
                bl = true;
            }
            catch
            {
                bl = false;
            }
            return bl;
        }

        /// <summary>
        /// Returns true when no client is connected, since there is nothing to close. Otherwise it
        /// shuts down both directions before closing the stream and the client, and an exception
        /// anywhere in that sequence yields false.
        /// </summary>
        public bool Disconnect()
        {
            bool bl = false;
            if (_tcpClient != null && _tcpClient.Connected)
            {
                try
                {
                    _tcpClient.Client.Shutdown(SocketShutdown.Both);
                    ns.Close();
                    ns.Dispose();
                    _tcpClient.Close();
                    _tcpClient.Client.Close();

                    bl = true;
                }
                catch
                {
                    bl = false;
                }
            }
            else
            {
                bl = true;
            }
            return bl;
        }

        public TcpListener TcpListen
        {
            get
            {
                return _tcpListener;
            }
        }

        public TcpClient TcpClient
        {
            get
            {
                return _tcpClient;
            }
        }

        public NetworkStream NetStream
        {
            get
            {
                return ns;
            }
        }

        /// <summary>
        /// GetBuffer can return an array longer than the serialized data, so len from ms.Length
        /// bounds the write. For example, a 700-byte payload in a 1024-byte buffer sends only 700
        /// bytes after the prefix.
        /// </summary>
        public static void Send(NetworkStream ns, SocketData sd)
        {
            IFormatter iFormatter = new SoapFormatter();
            MemoryStream ms = new MemoryStream();
            iFormatter.Serialize(ms, sd);

            byte[] buffer = ms.GetBuffer();
            int len = (int)ms.Length;
            // The length prefix uses this machine's byte order, so sender and receiver must share
            // endianness.
            byte[] byteLength = BitConverter.GetBytes(len);

            ns.Write(byteLength, 0, 4);
            ns.Write(buffer, 0, len);
            ns.Flush();
            ms.Close();
        }

        /// <summary>
        /// Reads the 4-byte length, then reads at most 1024 bytes or the remaining count per pass
        /// until the count reaches zero. For example, 2500 bytes arrive as reads of up to 1024,
        /// 1024 and 452. A zero or negative length returns null without reading a body.
        /// </summary>
        public static SocketData Receive(NetworkStream ns)
        {
            MemoryStream ms = new MemoryStream();
            SocketData sd;
            Byte[] bytes = new Byte[4];
            int j = ns.Read(bytes, 0, 4);
            int byteLength = BitConverter.ToInt32(bytes, 0);
            if (byteLength > 0)
            {
                while (byteLength > 0)
                {
                    bytes = new Byte[1024];
                    j = ns.Read(bytes, 0, Math.Min(byteLength, bytes.Length));
                    // A zero-byte read means the peer closed mid-message. Without this throw the
                    // loop would spin forever on an unchanged remainder.
                    if (j == 0)
                    {
                        throw new EndOfStreamException("Connection closed before the whole message arrived.");
                    }
                    ms.Write(bytes, 0, j);
                    byteLength -= j;
                }
                IFormatter iFormatter = new SoapFormatter();
                iFormatter.Binder = new SocketDataBinder();
                // Rewinds after the writes so that Deserialize starts at the first byte.
                ms.Position = 0;
                sd = (SocketData)iFormatter.Deserialize(ms);
                ms.Close();
            }
            else
            {
                sd = null;
            }

            return sd;
        }

        /// <summary>
        /// Accepts any type name found in the assembly that defines SocketData, plus string. Every
        /// other name throws SerializationException, which aborts Receive.
        /// </summary>
        private sealed class SocketDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Assembly own = typeof(SocketData).Assembly;
                if (new AssemblyName(assemblyName).Name == own.GetName().Name)
                {
                    Type type = own.GetType(typeName, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
