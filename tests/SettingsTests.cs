using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SupremaFirmware2DeviceConnector;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SupremaRemoveDoorAndAddDoorLeaveDoorOneAsGiven()
        {
            Rig rig = Rig.Connect();
            // A door planted under id 5 shows that SupremaRemoveDoor clears existing doors, since
            // Assert.Single below then finds only the added one.
            rig.Terminal.Doors[5] = Util.AllocateStructure<BS2Door>();

            Assert.True(rig.Connector.SupremaRemoveDoor());
            Assert.True(rig.Connector.SupremaAddDoor("Main", 7, 1, 2, 1));

            BS2Door door = Assert.Single(rig.Terminal.Doors.Values);
            Assert.Equal(1u, door.doorID);
            // The stored name is a fixed-size byte array padded with zero bytes, hence the trim.
            Assert.Equal("Main", Encoding.UTF8.GetString(door.name).TrimEnd('\0'));
            Assert.Equal(7u, door.autoLockTimeout);
            // The single timeout argument 7 ends up in both autoLockTimeout and heldOpenTimeout.
            Assert.Equal(7u, door.heldOpenTimeout);
            Assert.Equal(1, door.relay.port);
            Assert.Equal(2, door.button.port);
            Assert.Equal(1, door.button.switchType);
        }

        [Fact]
        public void SupremaAuthConfigTurnsOnTheSchedulesNamed()
        {
            Rig rig = Rig.Connect();

            Assert.True(rig.Connector.SupremaAuthConfig("1;3", true, false, 20));

            BS2AuthConfig config = rig.Terminal.AuthConfig;
            // "1;3" sets entries 1 and 3 of the eleven schedules, counting from zero, to 1; all
            // others stay 0.
            Assert.Equal(new uint[] { 0, 1, 0, 1, 0, 0, 0, 0, 0, 0, 0 }, config.authSchedule);
            // The first flag true gives useServerMatching 1, the second false gives useFullAccess
            // 0, and 20 goes into authTimeout.
            Assert.Equal(1, config.useServerMatching);
            Assert.Equal(0, config.useFullAccess);
            Assert.Equal(20, config.authTimeout);
        }

        /// <summary>
        /// Two hours give 2 × 3600 = 7200 seconds; 13 lies outside the twelve-hour range and leaves
        /// the time zone at 0.
        /// </summary>
        [Theory]
        [InlineData(2, 7200)]
        [InlineData(13, 0)]
        public void SupremSystemConfigSetsTheTimeZoneWithinTwelveHoursAndTheFlags(int hours, int seconds)
        {
            Rig rig = Rig.Connect();

            Assert.True(rig.Connector.SupremSystemConfig(hours, true, false, true, false, true, 30, true));

            BS2SystemConfig config = rig.Terminal.SystemConfig;
            Assert.Equal(seconds, config.timezone);
            // The flags passed true, false, true, false, true and the last true land in this order
            // of fields; the 30 becomes cameraFrequency.
            Assert.Equal(new byte[] { 1, 0, 1, 0, 1, 1 }, new[] { config.syncTime, config.useInterphone, config.keyEncrypted, config.useJobCode, config.useAlphanumericID, config.secureTamper });
            Assert.Equal(30u, config.cameraFrequency);
        }

        [Fact]
        public void RestartDropsTheConnectionAndFailsWhenNotConnected()
        {
            Rig rig = Rig.Connect();

            Assert.True(rig.Connector.Restart());
            Assert.False(rig.Connector.CheckConnection());
            // Restart returns false once the connection has been dropped, with or without the
            // "dev" argument.
            Assert.False(rig.Connector.Restart());

            Assert.True(rig.Connector.ConnectEthernet());
            Assert.True(rig.Connector.Restart("dev"));
            Assert.False(rig.Connector.CheckConnection());
            Assert.False(rig.Connector.Restart("dev"));
        }

        [Fact]
        public void CheckConnectionInServerModeStartsTheServerAndSeesTheTerminalConnected()
        {
            // Listening on port 0 takes a free port from the system, which is freed again so the
            // server can bind to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            SupremaServer.SupremaServer server = new SupremaServer.SupremaServer(port, IPAddress.Loopback);
            Rig rig = new Rig(withTerminal: false, supremaMode: (int)DeviceConnections.SupremaMode.ModeServer, server: server);

            // The first check reports false but starts the server, as the next assertion shows.
            Assert.False(rig.Connector.CheckConnection());
            Assert.True(server.startServer);

            using (TcpClient terminal = new TcpClient())
            {
                terminal.Connect(IPAddress.Loopback, port);
                // The server registers the client asynchronously, so the check is polled for up to
                // five seconds.
                Assert.True(SpinWait.SpinUntil(() => rig.Connector.CheckConnection(), 5000));
            }
            // Disposing the client ends its stream, so the server's read loop drops it and the
            // check turns false.
            Assert.True(SpinWait.SpinUntil(() => !rig.Connector.CheckConnection(), 5000));
        }
    }
}
