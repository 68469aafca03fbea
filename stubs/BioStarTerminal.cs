// Stand-in for a Suprema BioStar 2 terminal, in the process: the SDK stand-in (API) reaches it at its IP address
// and port. Its caller creates it, reads what it holds, and acts as the person at it (cards, fingers, its clock).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace SupremaFirmware2DeviceConnector
{
    public class BioStarUser
    {
        public string UserID;
        public string Name;
        public byte[] Pin;
        public BS2UserSetting Setting;
        public List<BS2CSNCard> Cards = new List<BS2CSNCard>();
        public List<BS2Fingerprint> Fingerprints = new List<BS2Fingerprint>();
        public List<BS2Face> Faces = new List<BS2Face>();
        //unwarped face images (JPEG) of FaceEx terminals
        public List<byte[]> FaceImages = new List<byte[]>();
    }

    public class BioStarTerminal
    {
        private static readonly List<BioStarTerminal> terminals = new List<BioStarTerminal>();

        public readonly string IP;
        public readonly int Port;
        public readonly uint TerminalID;
        public bool CardSupported = true;
        public bool FingerSupported = true;
        public bool FaceSupported = true;
        public bool UserNameSupported = true;
        public bool PinSupported = true;
        public bool PhotoSupported = true;
        public bool UnwarpedFaceSupported = true;
        public BS2FingerprintTemplateFormatEnum TemplateFormat = BS2FingerprintTemplateFormatEnum.FORMAT_SUPREMA;
        public TimeSpan ScanTimeout = TimeSpan.FromSeconds(5);
        public readonly Dictionary<string, BioStarUser> Users = new Dictionary<string, BioStarUser>();
        public readonly List<BS2Event> Log = new List<BS2Event>();
        public readonly Dictionary<uint, BS2Door> Doors = new Dictionary<uint, BS2Door>();
        public BS2AuthConfig AuthConfig = Util.AllocateStructure<BS2AuthConfig>();
        public BS2SystemConfig SystemConfig = Util.AllocateStructure<BS2SystemConfig>();

        internal API.OnLogReceived Monitor;
        private uint clockSet;
        private Stopwatch clockRun;
        private uint lastEventID = 0;
        private TaskCompletionSource<ulong> cardScan;
        private TaskCompletionSource<Tuple<byte[], int>> fingerScan;

        public BioStarTerminal(string ip, int port, uint terminalID)
        {
            this.IP = ip;
            this.Port = port;
            this.TerminalID = terminalID;
            this.Clock = (uint)Util.ConvertToUnixTimestamp(DateTime.Now);
            lock (terminals)
            {
                terminals.Add(this);
            }
        }

        public bool Connected { get; internal set; }

        //seconds since 1970 on the terminal's own clock, which runs on from the time set
        public uint Clock
        {
            get { return this.clockSet + (uint)this.clockRun.Elapsed.TotalSeconds; }
            set
            {
                this.clockSet = value;
                this.clockRun = Stopwatch.StartNew();
            }
        }

        public bool ScanWaiting
        {
            get { lock (this) { return this.cardScan != null || this.fingerScan != null; } }
        }

        internal static BioStarTerminal Find(Func<BioStarTerminal, bool> match)
        {
            lock (terminals)
            {
                return terminals.FirstOrDefault(match);
            }
        }

        //the connection drops, as on a disconnection or a restart
        internal void Drop()
        {
            this.Connected = false;
            this.Monitor = null;
        }

        //a card held to the terminal: it answers a waiting scan, else the terminal authenticates it
        public void PresentCard(ulong number, byte key)
        {
            if (Answer(ref this.cardScan, number))
            {
                return;
            }
            byte[] data = CardData(number);
            BioStarUser user;
            lock (this)
            {
                user = this.Users.Values.FirstOrDefault(u => u.Cards.Any(c => c.data.SequenceEqual(data)));
            }
            this.AddEvent(user != null ? BS2EventCodeEnum.VERIFY_SUCCESS_CARD : BS2EventCodeEnum.VERIFY_FAIL_CARD, user?.UserID, key);
        }

        //a finger placed on the sensor (a template and its quality, 0 to 100)
        public void PlaceFinger(byte[] template, int quality, byte key)
        {
            if (Answer(ref this.fingerScan, Tuple.Create(template, quality)))
            {
                return;
            }
            BioStarUser user;
            lock (this)
            {
                user = this.Users.Values.FirstOrDefault(u => u.Fingerprints.Any(f => Matches(f.data, template)));
            }
            this.AddEvent(user != null ? BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER : BS2EventCodeEnum.IDENTIFY_FAIL_FINGER, user?.UserID, key);
        }

        //logs an event with the next ID and the terminal's clock, and passes it to the monitoring callback
        public void AddEvent(BS2EventCodeEnum code, string userID, byte key)
        {
            lock (this)
            {
                BS2Event e = Util.AllocateStructure<BS2Event>();
                e.id = ++this.lastEventID;
                e.dateTime = this.Clock;
                e.deviceID = this.TerminalID;
                e.code = (ushort)code;
                e.param = key;
                Encoding.ASCII.GetBytes(userID ?? "").CopyTo(e.userID, 0);
                this.Log.Add(e);
                if (this.Monitor != null)
                {
                    IntPtr log = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Event)));
                    Marshal.StructureToPtr(e, log, false);
                    this.Monitor(this.TerminalID, log);
                    Marshal.FreeHGlobal(log);
                }
            }
        }

        internal static bool Matches(byte[] fingerprint, byte[] template)
        {
            int size = BS2Environment.BS2_FINGER_TEMPLATE_SIZE;
            // A finger is identified here only when the template equals the first or the second
            // stored template of a fingerprint byte for byte; its quality is not checked, unlike a
            // real terminal, which matches fingerprints by similarity.
            return fingerprint.Take(size).SequenceEqual(template) || fingerprint.Skip(size).SequenceEqual(template);
        }

        //the card number as hex digits, right-aligned over the card's data
        internal static byte[] CardData(ulong number)
        {
            byte[] data = new byte[BS2Environment.BS2_CARD_DATA_SIZE];
            for (int i = data.Length - 1; number > 0; i--, number >>= 8)
            {
                data[i] = (byte)number;
            }
            return data;
        }

        internal bool WaitForCard(out ulong number)
        {
            return this.Wait(ref this.cardScan, out number);
        }

        internal bool WaitForFinger(out Tuple<byte[], int> finger)
        {
            return this.Wait(ref this.fingerScan, out finger);
        }

        private bool Wait<T>(ref TaskCompletionSource<T> scan, out T value)
        {
            TaskCompletionSource<T> waiting = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (this)
            {
                scan = waiting;
            }
            bool answered = waiting.Task.Wait(this.ScanTimeout);
            lock (this)
            {
                if (scan == waiting)
                {
                    scan = null;
                }
            }
            value = answered ? waiting.Task.Result : default(T);
            return answered;
        }

        private bool Answer<T>(ref TaskCompletionSource<T> scan, T value)
        {
            TaskCompletionSource<T> waiting;
            lock (this)
            {
                waiting = scan;
                scan = null;
            }
            return waiting != null && waiting.TrySetResult(value);
        }
    }
}
