// Stand-in for the EasySocketX socket control, which no registry serves here: a small TCP server on
// port 7000 with only the members that SeaEnv calls. Every event is raised through await continuations
// on the thread that set ServerActive = true (the window's UI thread).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EasySocketX
{
    public delegate void SConnectHandler(string LocalName, string PeerIP, string PeerPort, string IP, string Port, ref bool Connected, ref string SaveDataID, ref int UserDataSize);

    public delegate void SConnectionHandler(string DataID, string LocalName, string PeerIP, string PeerPort, string IP, string Port, int UserDataSize, int UserDataPoint);

    public delegate void SDataReceiveStringHandler(string DataID, string DataString, int DataSize, int UserDataSize, int UserDataPoint, bool OnTimeOut);

    public class EasySocketXX
    {
        private const int ServerPort = 7000;

        private class Connection
        {
            public TcpClient Client;
            public string DataID, LocalName, PeerIP, PeerPort, IP, Port;
            public int UserDataSize;
        }

        private readonly List<Connection> connections = new List<Connection>();
        private TcpListener listener;

        public event SConnectHandler OnSConnect;
        public event SConnectionHandler OnSConnected;
        public event SConnectionHandler OnSDisconnect;
        public event SDataReceiveStringHandler OnSDataReceiveString;

        /// <summary>
        /// At most this many bytes are handed over in one OnSDataReceiveString call.
        /// </summary>
        public int SOneBlockSize { get; set; } = 1024;

        public int SConnectedCount
        {
            get { return connections.Count; }
        }

        public bool ServerActive
        {
            get { return listener != null; }
            set
            {
                if (value == (listener != null))
                    return;
                if (value)
                {
                    listener = new TcpListener(IPAddress.Any, ServerPort);
                    listener.Start();
                    Accept(listener);
                }
                else
                {
                    listener.Stop();
                    listener = null;
                }
            }
        }

        /// <summary>
        /// The ID of the i-th live connection, i from 1 to SConnectedCount, in order of connection.
        /// </summary>
        public string SGetIDString(int i)
        {
            return connections[i - 1].DataID;
        }

        public void SBrodcastMsg(string msg)
        {
            byte[] data = Encoding.ASCII.GetBytes(msg);
            foreach (Connection connection in connections.ToArray())
            {
                try
                {
                    connection.Client.GetStream().Write(data, 0, data.Length);
                }
                catch (IOException)
                {
                    // A peer that is gone is dropped by its receive loop.
                }
            }
        }

        /// <summary>
        /// Closes every connection; no OnSDisconnect is raised for them.
        /// </summary>
        public void SDisconnectAll()
        {
            foreach (Connection connection in connections)
                connection.Client.Close();
            connections.Clear();
        }

        private async void Accept(TcpListener server)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await server.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                if (listener != server)
                {
                    client.Close();
                    return;
                }

                IPEndPoint peer = (IPEndPoint)client.Client.RemoteEndPoint;
                IPEndPoint local = (IPEndPoint)client.Client.LocalEndPoint;
                Connection connection = new Connection
                {
                    Client = client,
                    DataID = peer.ToString(),
                    LocalName = Dns.GetHostName(),
                    PeerIP = peer.Address.ToString(),
                    PeerPort = peer.Port.ToString(),
                    IP = local.Address.ToString(),
                    Port = local.Port.ToString()
                };
                bool connected = true;
                OnSConnect?.Invoke(connection.LocalName, connection.PeerIP, connection.PeerPort, connection.IP, connection.Port,
                    ref connected, ref connection.DataID, ref connection.UserDataSize);
                if (!connected)
                {
                    client.Close();
                    continue;
                }

                connections.Add(connection);
                Raise(OnSConnected, connection);
                Receive(connection);
            }
        }

        private async void Receive(Connection connection)
        {
            byte[] buffer = new byte[SOneBlockSize];
            while (true)
            {
                int size;
                try
                {
                    size = await connection.Client.GetStream().ReadAsync(buffer, 0, buffer.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    size = 0;
                }
                if (listener == null || !connections.Contains(connection))
                {
                    connection.Client.Close();
                    return;
                }
                if (size == 0)
                {
                    Raise(OnSDisconnect, connection);
                    connections.Remove(connection);
                    connection.Client.Close();
                    return;
                }
                OnSDataReceiveString?.Invoke(connection.DataID, Encoding.ASCII.GetString(buffer, 0, size), size, connection.UserDataSize, 0, false);
            }
        }

        private static void Raise(SConnectionHandler handler, Connection c)
        {
            handler?.Invoke(c.DataID, c.LocalName, c.PeerIP, c.PeerPort, c.IP, c.Port, c.UserDataSize, 0);
        }
    }
}
