/*
 * Checks that ProbarConexionInternet reports the same as NetworkInterface.GetIsNetworkAvailable,
 * so the test also passes offline.
 */
using System.Net.NetworkInformation;
using ObsaTra.Utils;
using Xunit;

namespace Security.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ProbarConexionInternetDiceLoQueDicenLasInterfaces()
        {
            Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), Util.ProbarConexionInternet());
        }
    }
}
