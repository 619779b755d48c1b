/*
 * Tests SocketUtility over real loopback connections, each listening on port 0 so the system picks
 * a free port. They cover a round trip of every SocketData field, a clean disconnect, listen and
 * connect failures, and Receive rejecting a wrong payload type and a truncated frame.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Threading.Tasks;
using priteNo;
using Test;
using Xunit;

namespace Tests
{
    public class SocketUtilityTests
    {
        private static IPEndPoint Loopback(SocketUtility server)
        {
            // The listener's LocalEndpoint holds the port actually bound, which differs from the 0
            // passed in, so this is only meaningful after Listen has succeeded.
            return new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)server.TcpListen.LocalEndpoint).Port);
        }

        // Listens on a port the system picks, connects a client to it and returns the server's side of the connection.
        private static NetworkStream Open(SocketUtility server, out SocketUtility client)
        {
            Assert.True(server.Listen());
            client = new SocketUtility(Loopback(server));
            Assert.True(client.Connect());
            return server.TcpListen.AcceptTcpClient().GetStream();
        }

        [Fact]
        public void SendAndReceive_CarryEveryFieldBothWays()
        {
            SocketUtility server = new SocketUtility(0);
            SocketUtility client;
            NetworkStream serverStream = Open(server, out client);
            string clientIP = client.TcpClient.Client.LocalEndPoint.ToString();
            string serverIP = Loopback(server).ToString();

            SocketUtility.Send(client.NetStream, new SocketData(OperateType.Transfer, OperateInfo.SendAgain, "Data Source=web;Initial Catalog=count", clientIP, serverIP));
            SocketData received = SocketUtility.Receive(serverStream);
            Assert.Equal(OperateType.Transfer, received.OperateType);
            Assert.Equal(OperateInfo.SendAgain, received.OperateInfo);
            Assert.Equal("Data Source=web;Initial Catalog=count", received.ConnString);
            Assert.Equal(clientIP, received.ClientIP);
            Assert.Equal(serverIP, received.ServerIP);

            received.OperateInfo = OperateInfo.Success;
            SocketUtility.Send(serverStream, received);
            Assert.Equal(OperateInfo.Success, SocketUtility.Receive(client.NetStream).OperateInfo);
            server.TcpListen.Stop();
        }

        [Fact]
        public void Disconnect_ClosesConnection_ServerReceivesNull()
        {
            SocketUtility server = new SocketUtility(0);
            SocketUtility client;
            NetworkStream serverStream = Open(server, out client);

            Assert.True(client.Disconnect());
            // After the client closes, Receive on the server side returns null instead of
            // throwing.
            Assert.Null(SocketUtility.Receive(serverStream));
            server.TcpListen.Stop();
        }

        [Fact]
        public void ListenOnTakenPortAndConnectToNothing_ReturnFalse()
        {
            SocketUtility server = new SocketUtility(0);
            Assert.True(server.Listen());
            IPEndPoint endpoint = Loopback(server);
            // Binding a second listener to the same port makes Listen return false instead of
            // throwing.
            Assert.False(new SocketUtility(endpoint.Port).Listen());
            server.TcpListen.Stop();

            SocketUtility client = new SocketUtility(endpoint);
            // With the listener stopped nothing accepts, so Connect returns false; Disconnect
            // still returns true after that failure and on an object that never connected.
            Assert.False(client.Connect());
            Assert.True(client.Disconnect());
            Assert.True(new SocketUtility(endpoint).Disconnect());
        }

        [Fact]
        public void Receive_RefusesTypeFromAnotherAssemblyAndCutMessage()
        {
            SocketUtility server = new SocketUtility(0);
            SocketUtility client;
            NetworkStream serverStream = Open(server, out client);
            MemoryStream ms = new MemoryStream();
            new SoapFormatter().Serialize(ms, new NetData(Status.CreateWeb, "site"));

            // Builds a frame by hand: a 4-byte length from BitConverter, in machine byte order,
            // then the SOAP bytes of a NetData instead of a SocketData.
            client.NetStream.Write(System.BitConverter.GetBytes((int)ms.Length), 0, 4);
            client.NetStream.Write(ms.ToArray(), 0, (int)ms.Length);
            Assert.Throws<SerializationException>(() => SocketUtility.Receive(serverStream));

            // Announces 100 bytes but sends only 10 and then closes, so the reader reaches end of
            // stream mid-message.
            client.NetStream.Write(System.BitConverter.GetBytes(100), 0, 4);
            client.NetStream.Write(new byte[10], 0, 10);
            Assert.True(client.Disconnect());
            // Receive runs on a task so that a hang makes Wait return false after 5 seconds and
            // fails Assert.Throws instead of blocking the test; the EndOfStreamException arrives
            // wrapped in an AggregateException.
            Task<SocketData> cut = Task.Run(() => SocketUtility.Receive(serverStream));
            Assert.IsType<EndOfStreamException>(Assert.Throws<AggregateException>(() => cut.Wait(5000)).InnerException);
            server.TcpListen.Stop();
        }
    }
}
