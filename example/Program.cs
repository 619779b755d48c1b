/*
 * Runs one request and reply over loopback TCP inside one process: a listener on the port from the
 * first argument, a client connected to it, and the accepted server stream. The client sends a
 * SocketData with the second argument and both endpoints; the server prints it, marks it Success
 * and sends it back, and the client prints the reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using priteNo;

namespace Example
{
    public static class Program
    {
        // Usage: mono Example.exe PORT CONNSTRING
        public static int Main(string[] args)
        {
            // A missing or non-numeric first argument throws here rather than producing exit code
            // 1.
            int port = int.Parse(args[0]);
            SocketUtility server = new SocketUtility(port);
            if (!server.Listen())
            {
                Console.WriteLine("Listen on port " + port + " failed");
                return 1;
            }
            SocketUtility client = new SocketUtility(new IPEndPoint(IPAddress.Loopback, port));
            if (!client.Connect())
            {
                Console.WriteLine("Connect to 127.0.0.1:" + port + " failed");
                return 1;
            }
            // Accept comes only after Connect succeeded, so the connection is already pending and
            // this call does not wait for one.
            NetworkStream serverStream = server.TcpListen.AcceptTcpClient().GetStream();

            Socket socket = client.TcpClient.Client;
            SocketUtility.Send(client.NetStream, new SocketData(OperateType.Web, OperateInfo.Send, args[1], socket.LocalEndPoint.ToString(), socket.RemoteEndPoint.ToString()));

            SocketData received = SocketUtility.Receive(serverStream);
            Console.WriteLine("Server received: " + received.OperateType + ", " + received.OperateInfo + ", " + received.ConnString + ", client " + received.ClientIP + ", server " + received.ServerIP);
            received.OperateInfo = OperateInfo.Success;
            SocketUtility.Send(serverStream, received);

            Console.WriteLine("Client received: " + SocketUtility.Receive(client.NetStream).OperateInfo);
            Console.WriteLine("Disconnect: " + client.Disconnect());
            server.TcpListen.Stop();
            return 0;
        }
    }
}
