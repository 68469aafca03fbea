using System;
using SupremaFirmware2DeviceConnector;
using Xunit;

namespace Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectEthernetReachesTheTerminalAndRaisesTheConnectedEvent()
        {
            Rig rig = new Rig();

            Assert.True(rig.Connector.ConnectEthernet());

            Assert.True(rig.Terminal.Connected);
            // The connected event fires exactly once, carrying the connector's own id.
            Assert.Equal(new[] { rig.Connector.IdDevice }, rig.Connected);
        }

        [Fact]
        public void ConnectEthernetToAPortWithNoTerminalFailsWithTheErrorEvent()
        {
            Rig rig = new Rig(withTerminal: false);

            Assert.False(rig.Connector.ConnectEthernet());

            Assert.Empty(rig.Connected);
            // With nothing listening on the port, one error event is raised and no connected
            // event.
            Assert.Single(rig.Errors);
        }

        [Fact]
        public void CheckConnectionIsTrueUntilDisconnect()
        {
            Rig rig = Rig.Connect();
            Assert.True(rig.Connector.CheckConnection());

            Assert.True(rig.Connector.Disconnect());

            Assert.Equal(new[] { rig.Connector.IdDevice }, rig.Disconnected);
            Assert.False(rig.Terminal.Connected);
            Assert.False(rig.Connector.CheckConnection());
        }

        /// <summary>
        /// A GMT offset of 3 adds three hours to now; 13 lies outside the twelve-hour range and
        /// adds none.
        /// </summary>
        [Theory]
        [InlineData(3, 3)]
        [InlineData(13, 0)]
        public void SetDeviceTimeSetsNowPlusTheGmtHoursWithinTwelve(int timeZoneGMT, int hoursAdded)
        {
            Rig rig = Rig.Connect();
            // Zeroing the clock first keeps the assertion from passing on a clock that was already
            // near the expected time.
            rig.Terminal.Clock = 0;

            Assert.True(rig.Connector.SetDeviceTime(timeZoneGMT));

            double expected = Util.ConvertToUnixTimestamp(DateTime.Now.AddHours(hoursAdded));
            // expected is computed after the call, so the stored clock can only trail it; the
            // window allows 3 seconds for that and 1 second for rounding.
            Assert.InRange(rig.Terminal.Clock, expected - 3, expected + 1);
        }
    }
}
