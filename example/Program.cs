// The host program's part: a stand-in terminal, a SupremaServer and the connector, driven through each of its operations.
using System;
using System.Data;
using SupremaFirmware2DeviceConnector;

string ip = args.Length > 0 ? args[0] : "127.0.0.1";
// int.Parse throws if the second argument is not a number.
int port = args.Length > 1 ? int.Parse(args[1]) : 51211;

BioStarTerminal terminal = new BioStarTerminal(ip, port, 541234567);
// With the default port this listens on 51212, one above the terminal's port.
SupremaServer.SupremaServer server = new SupremaServer.SupremaServer(port + 1);
SupremaFirmware2DeviceConnector.SupremaFirmware2DeviceConnector connector = new SupremaFirmware2DeviceConnector.SupremaFirmware2DeviceConnector(
    "1", "Entrance", "Lobby", 0, ip, port, 0, 0, server, false, true, false, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);

// The handlers are attached before ConnectEthernet, so the connect and error events of the first
// call are printed too.
connector.OnConnectedDevice += (sender, id) => Console.WriteLine("event: device " + id + " connected");
connector.OnDisconnectedDevice += (sender, id) => Console.WriteLine("event: device " + id + " disconnected");
connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("event: device " + e.IdDevice + " error: " + e.Error);
connector.OnUserVerify += (sender, e) => Console.WriteLine("event: user " + e.EnrollNumber + " verified at " + e.DateTime);

Console.WriteLine("ConnectEthernet: " + connector.ConnectEthernet());
Console.WriteLine("SetDeviceTime: " + connector.SetDeviceTime(0));
Console.WriteLine("CheckConnection: " + connector.CheckConnection());
// The card number 12345678 here is the one presented at the terminal below, so that read belongs
// to this user.
Console.WriteLine("SetCompleteUserInfo: " + connector.SetCompleteUserInfo(1001, "Ana Silva", 1234, true, 0, 12345678u, 0, new byte[0], 0, new byte[0]));
DataTable users = connector.GetAllUserInfo();
Console.WriteLine("GetAllUserInfo: " + users.Rows.Count + " user(s)");
foreach (DataRow user in users.Rows)
{
    Console.WriteLine("  user " + user["EnrollNumber"] + ", " + user["Name"] + ", card " + user["CardNumber"]);
}
//the user holds the card to the terminal
terminal.PresentCard(12345678, 1);
// The log is fetched after the card presentation, so it can hold that read.
DataTable log = connector.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
Console.WriteLine("GetGeneralLogData: " + log.Rows.Count + " record(s)");
Console.WriteLine("Disconnect: " + connector.Disconnect());
