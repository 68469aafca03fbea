using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SupremaFirmware2DeviceConnector;
using Xunit;

namespace Tests
{
    public class TerminalInputTests
    {
        /// <summary>
        /// Each template is 384 bytes, and the two templates differ in every byte.
        /// </summary>
        private static readonly byte[] fingerA = Enumerable.Repeat((byte)0xA1, 384).ToArray();
        private static readonly byte[] fingerB = Enumerable.Repeat((byte)0xB2, 384).ToArray();

        //the person at the terminal acts once the terminal waits for a scan
        private static void WhenScanWaits(BioStarTerminal terminal, Action act)
        {
            // Fails the test if no scan is pending within five seconds.
            Assert.True(SpinWait.SpinUntil(() => terminal.ScanWaiting, 5000));
            act();
        }

        private static Rig WithUser(bool realTimeMovs = false, int addHoursInDaylightSavings = 0)
        {
            Rig rig = Rig.Connect(false, realTimeMovs, addHoursInDaylightSavings);
            // User 7 gets card "111" and a fingerprint made of fingerA twice; later reads of card
            // 111 or fingerA match this user, while card 999 and fingerB do not.
            Assert.True(rig.Connector.SetCompleteUserInfo(7, "Rui", 1, true, 0, "111", 1, fingerA.Concat(fingerA).ToArray(), 0, 0, new DataTable()));
            return rig;
        }

        [Fact]
        public async Task ReadCardWithReturnGivesTheCardPresentedOrMinusOne()
        {
            Rig rig = Rig.Connect();
            Task<string> read = Task.Run(() => rig.Connector.ReadCardWithReturn());
            WhenScanWaits(rig.Terminal, () => rig.Terminal.PresentCard(98765432, 0));
            // The result is the card number followed by ";0".
            Assert.Equal("98765432;0", await read);

            // With a 100 ms timeout and no card presented, the read times out quickly and returns
            // "-1".
            rig.Terminal.ScanTimeout = TimeSpan.FromMilliseconds(100);
            Assert.Equal("-1", rig.Connector.ReadCardWithReturn());
        }

        [Fact]
        public async Task StartEnrollWithReturnGivesTwoScansOfOneFingerAskingAgainAfterALowQualityOne()
        {
            Rig rig = Rig.Connect();
            Task<byte[]> enroll = Task.Run(() => rig.Connector.StartEnrollWithReturn(7, 0));
            // Quality 10 is rejected and the terminal asks again, so three placements give two
            // accepted scans.
            WhenScanWaits(rig.Terminal, () => rig.Terminal.PlaceFinger(fingerA, 10, 0));
            WhenScanWaits(rig.Terminal, () => rig.Terminal.PlaceFinger(fingerA, 80, 0));
            WhenScanWaits(rig.Terminal, () => rig.Terminal.PlaceFinger(fingerA, 80, 0));

            // The two accepted 384-byte scans are returned joined, 768 bytes in all.
            Assert.Equal(fingerA.Concat(fingerA), await enroll);
        }

        [Fact]
        public async Task StartEnrollWithReturnGivesNothingForTwoDifferentFingers()
        {
            Rig rig = Rig.Connect();
            Task<byte[]> enroll = Task.Run(() => rig.Connector.StartEnrollWithReturn(7, 0));
            WhenScanWaits(rig.Terminal, () => rig.Terminal.PlaceFinger(fingerA, 80, 0));
            WhenScanWaits(rig.Terminal, () => rig.Terminal.PlaceFinger(fingerB, 80, 0));

            // Mismatched fingers give an empty array, not null.
            Assert.Empty(await enroll);
        }

        [Fact]
        public void GetGeneralLogDataKeepsOnlyTheAuthenticationsOfUsers()
        {
            Rig rig = WithUser();
            // Fixing the clock gives every event below a known time.
            rig.Terminal.Clock = (uint)Util.ConvertToUnixTimestamp(new DateTime(2026, 1, 15, 10, 0, 0));
            rig.Terminal.PresentCard(111, 1);
            rig.Terminal.PresentCard(999, 1);
            rig.Terminal.PlaceFinger(fingerA, 80, 2);
            rig.Terminal.PlaceFinger(fingerB, 80, 2);
            // Of these five events, only the reads of card 111 and fingerA are successful
            // authentications of user 7. Card 999 and fingerB fail, and DOOR_OPENED is not an
            // authentication.
            rig.Terminal.AddEvent(BS2EventCodeEnum.DOOR_OPENED, "7", 0);

            DataTable log = rig.Connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);

            Assert.Equal(2, log.Rows.Count);
            Assert.All(log.Rows.Cast<DataRow>(), row => Assert.Equal("7", row["EnrollNumber"]));
            Assert.Equal(new DateTime(2026, 1, 15, 10, 0, 0), (DateTime)log.Rows[0]["DateTime"], TimeSpan.FromSeconds(2));
            // GetNewRecords returns the same records, compared here by their times.
            Assert.Equal(log.Rows.Cast<DataRow>().Select(r => r["DateTime"]), rig.Connector.GetNewRecords().Rows.Cast<DataRow>().Select(r => r["DateTime"]));
        }

        [Fact]
        public void GetGeneralLogDataMovesOnlyEventsInUkSummerTime()
        {
            // One hour is added to events that fall in summer time.
            Rig rig = WithUser(addHoursInDaylightSavings: 1);
            rig.Terminal.Clock = (uint)Util.ConvertToUnixTimestamp(new DateTime(2026, 7, 1, 10, 0, 0));
            rig.Terminal.PresentCard(111, 0);
            rig.Terminal.Clock = (uint)Util.ConvertToUnixTimestamp(new DateTime(2026, 12, 1, 10, 0, 0));
            rig.Terminal.PresentCard(111, 0);

            DataTable log = rig.Connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);

            // The July event moves from 10:00 to 11:00, while the December one below keeps 10:00.
            Assert.Equal(new DateTime(2026, 7, 1, 11, 0, 0), (DateTime)log.Rows[0]["DateTime"], TimeSpan.FromSeconds(2));
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), (DateTime)log.Rows[1]["DateTime"], TimeSpan.FromSeconds(2));
        }

        [Fact]
        public void AuthenticationsReachTheHostLiveUntilStopRealTimeReads()
        {
            Rig rig = WithUser(realTimeMovs: true);
            Assert.NotNull(rig.Connector.GetAllUserInfo());

            rig.Terminal.PresentCard(111, 3);

            DeviceConnections.DeviceConnVerifyEventArgs verified = Assert.Single(rig.Verified);
            Assert.Equal(7, verified.EnrollNumber);
            Assert.Equal((int)BS2EventCodeEnum.VERIFY_SUCCESS_CARD, verified.EventCode);
            Assert.Equal(3, verified.InOutMode);
            // The live event carries the terminal clock at the time of the read, within two
            // seconds.
            Assert.Equal(Util.ConvertFromUnixTimestamp(rig.Terminal.Clock), verified.DateTime, TimeSpan.FromSeconds(2));

            Assert.True(rig.Connector.StopRealTimeReads());
            rig.Terminal.PresentCard(111, 3);
            // After StopRealTimeReads a further read raises no event, so the list still holds only
            // the first.
            Assert.Single(rig.Verified);
        }

        [Fact]
        public void ClearLogEmptiesTheLog()
        {
            Rig rig = WithUser();
            rig.Terminal.PresentCard(111, 0);

            Assert.True(rig.Connector.ClearLog(false, DateTime.Now, DateTime.Now));

            Assert.Empty(rig.Terminal.Log);
        }
    }
}
