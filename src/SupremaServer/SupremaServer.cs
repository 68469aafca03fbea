/*
 * Accepts TCP connections from terminals and keeps a list of the open ones, so checkConnect can
 * tell whether a terminal at a given IPv4 address is connected now. startService starts the
 * listener and a background accept loop. Each accepted client is added to the list and given its
 * own read loop, which removes and closes it once a read returns zero bytes or throws IOException.
 * The list is locked on every access because these loops and the callers of checkConnect may run
 * on different threads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SupremaServer
{
    //Terminals in server mode open a TCP connection to this server; it knows which of them are connected now.
    public class SupremaServer
    {
        /// <summary>
        /// Set by startService; nothing in this class sets it back to false.
        /// </summary>
        public bool startServer = false;
        private readonly int port;
        private readonly IPAddress address;
        private readonly List<TcpClient> terminals = new List<TcpClient>();

        public SupremaServer(int port, IPAddress address = null)
        {
            this.port = port;
            // With no address given, the listener accepts on every local interface.
            this.address = address ?? IPAddress.Any;
        }

        public void startService()
        {
            TcpListener listener = new TcpListener(this.address, this.port);
            listener.Start();
            this.startServer = true;
            // The accept loop is not awaited, so startService returns as soon as the listener has
            // started.
            _ = this.AcceptTerminals(listener);
        }

        public bool checkConnect(string ip)
        {
            lock (this.terminals)
            {
                return this.terminals.Any(t => ((IPEndPoint)t.Client.RemoteEndPoint).Address.MapToIPv4().ToString() == ip);
            }
        }

        private async Task AcceptTerminals(TcpListener listener)
        {
            while (true)
            {
                TcpClient terminal;
                try
                {
                    terminal = await listener.AcceptTcpClientAsync();
                }
                catch (SocketException)
                {
                    //only that connection failed: go on accepting the others
                    continue;
                }
                lock (this.terminals)
                {
                    this.terminals.Add(terminal);
                }
                _ = this.WatchTerminal(terminal);
            }
        }

        //the terminal counts as connected until it closes its connection
        private async Task WatchTerminal(TcpClient terminal)
        {
            byte[] buffer = new byte[1024];
            try
            {
                // The bytes read are thrown away; the loop only waits for the end of the stream.
                while (await terminal.GetStream().ReadAsync(buffer, 0, buffer.Length) > 0)
                {
                }
            }
            catch (IOException)
            {
            }
            lock (this.terminals)
            {
                this.terminals.Remove(terminal);
            }
            terminal.Close();
        }
    }
}
