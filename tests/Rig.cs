/*
 * Builds the fixture the test classes share. Each Rig takes a fresh port from a shared counter
 * and, unless told otherwise, starts a BioStarTerminal there on 127.0.0.1. It then builds a
 * connector aimed at that port and records the connector's events in lists for the tests to check.
 * Connect does the same and also requires ConnectEthernet to succeed.
 */
using System.Collections.Generic;
using System.Threading;
using SupremaFirmware2DeviceConnector;
using Xunit;
using Connector = SupremaFirmware2DeviceConnector.SupremaFirmware2DeviceConnector;

namespace Tests
{
    //a stand-in terminal and the connector, joined as the host program joins them, with the events it raises
    internal class Rig
    {
        /// <summary>
        /// Incremented with Interlocked so Rigs built by tests running in parallel get distinct
        /// ports; the first Rig gets 52001.
        /// </summary>
        private static int nextPort = 52000;

        public readonly BioStarTerminal Terminal;
        public readonly Connector Connector;
        public readonly List<string> Connected = new List<string>();
        public readonly List<string> Disconnected = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public readonly List<DeviceConnections.DeviceConnVerifyEventArgs> Verified = new List<DeviceConnections.DeviceConnVerifyEventArgs>();

        public Rig(bool faceEx = false, bool realTimeMovs = false, int addHoursInDaylightSavings = 0, bool withTerminal = true, int supremaMode = 0, SupremaServer.SupremaServer server = null)
        {
            int port = Interlocked.Increment(ref nextPort);
            // Without a terminal, Terminal stays null and nothing listens on the port.
            if (withTerminal)
            {
                // The terminal's device id is the port number itself.
                this.Terminal = new BioStarTerminal("127.0.0.1", port, (uint)port);
            }
            // The connector id is "dev" plus the port, for example "dev52001". Only faceEx,
            // supremaMode, server, addHoursInDaylightSavings and realTimeMovs come from the
            // parameters; every other argument is fixed.
            this.Connector = new Connector("dev" + port, "Terminal " + port, "", 0, "127.0.0.1", port, 0, supremaMode, server, faceEx, true, false, false, false, false, false, 0, false, addHoursInDaylightSavings, 0, 0, false, false, 0, realTimeMovs);
            this.Connector.OnConnectedDevice += (sender, id) => this.Connected.Add(id);
            this.Connector.OnDisconnectedDevice += (sender, id) => this.Disconnected.Add(id);
            this.Connector.OnErrorConnectingDevice += (sender, e) => this.Errors.Add(e.Error);
            this.Connector.OnUserVerify += (sender, e) => this.Verified.Add(e);
        }

        public static Rig Connect(bool faceEx = false, bool realTimeMovs = false, int addHoursInDaylightSavings = 0)
        {
            Rig rig = new Rig(faceEx, realTimeMovs, addHoursInDaylightSavings);
            // A failed connection fails the calling test here, before its own assertions run.
            Assert.True(rig.Connector.ConnectEthernet());
            return rig;
        }
    }
}
