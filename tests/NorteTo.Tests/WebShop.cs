/*
 * Builds a back-office shop connected to a local ShopServer.Server. The server reads and writes
 * table XML files in a per-shop folder. Tests place web-side rows with Place, run a sync, and read
 * what the server stored with Received. Dispose stops the server, so each instance belongs in a
 * using block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NorteTo.Objects;

namespace NorteTo.Tests
{
	/// <summary>
	/// A back-office shop that syncs with the web-shop stand-in, started on a free loopback port.
	/// </summary>
	public class WebShop : IDisposable
	{
		public readonly Shop Shop;
		public readonly string Folder;
		private readonly ShopServer.Server server;

		public WebShop()
		{
			Shop = BackOfficeShop.Create();
			Folder = Path.Combine(TestShop.DataFolder, "web-" + Shop.Name);
			Directory.CreateDirectory(Folder);
			// Binding to port 0 makes the OS pick a free loopback port. The probe is stopped again
			// so the server can bind that port itself.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The guid, user and password given to the server must match the serversettings set
			// below. A test changes the password to get an error answer.
			server = new ShopServer.Server(port, Folder, "guid-1", "user", "secret");
			Shop.serversettings.Server = "http://127.0.0.1:" + port;
			Shop.serversettings.WSDL = "shopiomgr2";
			Shop.serversettings.Guid = "guid-1";
			Shop.serversettings.Username = "user";
			Shop.serversettings.Password = "secret";
			Shop.syncsettings.WSSync = true;
			// The default rule approves orders paid by method "ideal", with any submethod, whose
			// status is "paid".
			Shop.syncsettings.AutoApprove = new MelriNor.Xml.Document("<autoapprove><payment method=\"ideal\" submethod=\"*\" status=\"paid\"/></autoapprove>").SelectSingleNode("autoapprove");
		}

		public void Place(string table, string rows)
		{
			// Wraps the rows in a root element named after the table and writes them to table.xml,
			// the same name Received loads.
			File.WriteAllText(Path.Combine(Folder, table + ".xml"), "<" + table + ">" + rows + "</" + table + ">");
		}

		public MelriNor.Xml.Document Received(string table)
		{
			var doc = new MelriNor.Xml.Document();
			doc.Load(Path.Combine(Folder, table + ".xml"));
			return doc;
		}

		public void Dispose()
		{
			server.Stop();
		}
	}
}
