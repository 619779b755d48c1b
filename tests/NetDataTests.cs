/*
 * Checks that a NetData with status CountWeb and an info string comes back unchanged after a SOAP
 * serialize and deserialize through a memory stream.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using Test;
using Xunit;

namespace Tests
{
    public class NetDataTests
    {
        [Fact]
        public void NetData_ComesBackWholeThroughFormatter()
        {
            SoapFormatter formatter = new SoapFormatter();
            MemoryStream ms = new MemoryStream();
            formatter.Serialize(ms, new NetData(Status.CountWeb, "visits: 42"));
            // Rewinds to the start, since Deserialize reads from the current position.
            ms.Position = 0;

            NetData data = (NetData)formatter.Deserialize(ms);
            Assert.Equal(Status.CountWeb, data.Status);
            Assert.Equal("visits: 42", data.Info);
        }
    }
}
