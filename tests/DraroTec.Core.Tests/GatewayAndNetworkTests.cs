using System.Net;
using System.Net.NetworkInformation;
using CytaTro.Server.DraroTec.Helper;
using CytaTro.Server.DraroTec.Helpers;
using Xunit;

namespace DraroTec.Core.Tests
{
    public class GatewayAndNetworkTests
    {
        [Fact]
        public void ClientSoftwareIdsMapToDisplayNames()
        {
            Assert.Equal("DradaVik for Windows", SecureGatewayClientSoftwareMapper.Map("DradaVik_Windows"));
            Assert.Equal("DradaVik for iOS", SecureGatewayClientSoftwareMapper.Map("DradaVik_iOS"));
        }

        [Fact]
        public void UnknownClientSoftwarePassesThroughAndNothingMapsToEmpty()
        {
            Assert.Equal("OpenSSH_9.6", SecureGatewayClientSoftwareMapper.Map("OpenSSH_9.6"));
            Assert.Equal("", SecureGatewayClientSoftwareMapper.Map(null));
            Assert.Equal("", SecureGatewayClientSoftwareMapper.Map(""));
        }

        [Fact]
        public void LocalAddressesAndDestinationsOfThisMachineAreKnown()
        {
            var loopback = NetworkHelper.GetLocalIPv4(NetworkInterfaceType.Loopback);

            Assert.Contains("127.0.0.1", loopback);
            Assert.True(NetworkHelper.DestinationIsLocalhost(loopback, Dns.GetHostName()));
            Assert.True(NetworkHelper.DestinationIsLocalhost(loopback, "127.0.0.1"));
        }

        [Fact]
        public void DotIsThisMachineAndOtherAddressesAreNot()
        {
            Assert.True(NetworkHelper.DestinationIsLocalhost([], "."));
            Assert.False(NetworkHelper.DestinationIsLocalhost([], "192.0.2.1"));
            Assert.True(NetworkHelper.DestinationIsLocalhost(["192.0.2.1"], "192.0.2.1"));
        }
    }
}
