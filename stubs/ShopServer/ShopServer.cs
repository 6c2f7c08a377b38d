// Stand-in for the web shop's SOAP service (shopiomgr2): a small server on 127.0.0.1 that answers
// Authenticate, PostData and RetrieveData as the program's proxy sends them (SOAP 1.1,
// document/literal, namespace http://tempuri.org/) and keeps what it is sent in its data folder:
// each table as <table>.xml, files under files/, the last status document as norteto.xml.
// Customers and orders placed in the web shop are rows that a user or a test writes into
// customers.xml and orders.xml.
// Start: mono ShopServer.exe <port> <data folder> <bizguid> <username> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ShopServer
{
	public class Server
	{
		private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Tempuri = "http://tempuri.org/";
		private readonly HttpListener listener = new HttpListener();
		private readonly string folder, guid, username, password;

		public static void Main(string[] args)
		{
			if (args.Length != 5)
			{
				Console.WriteLine("ShopServer <port> <data folder> <bizguid> <username> <password>");
				Environment.Exit(1);
			}
			new Server(int.Parse(args[0]), args[1], args[2], args[3], args[4]);
			Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		public Server(int port, string folder, string guid, string username, string password)
		{
			this.folder = folder;
			this.guid = guid;
			this.username = username;
			this.password = password;
			Directory.CreateDirectory(Path.Combine(folder, "files"));
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string answer;
				try
				{
					answer = Answer(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
					context.Response.ContentType = "text/xml; charset=utf-8";
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					answer = e.Message;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// Reads the operation and its one string from the SOAP body and wraps the result.
		/// </summary>
		private string Answer(string request)
		{
			var envelope = Load(request);
			var ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soap", Soap);
			XmlElement operation = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
			string result = Handle(operation.LocalName, operation.InnerText);
			var response = new XmlDocument();
			response.LoadXml("<soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body/></soap:Envelope>");
			XmlElement wrapper = response.CreateElement(operation.LocalName + "Response", Tempuri);
			wrapper.AppendChild(response.CreateElement(operation.LocalName + "Result", Tempuri)).InnerText = result;
			response.DocumentElement.FirstChild.AppendChild(wrapper);
			return response.OuterXml;
		}

		private string Handle(string operation, string xml)
		{
			XmlElement shopdata = Load(xml).DocumentElement;
			XmlNode id = shopdata.SelectSingleNode("identification");
			if (id == null || Text(id, "bizguid") != guid || Text(id, "username") != username || Text(id, "password") != password)
				return Error(1, "Identificatie onjuist");
			switch (operation)
			{
				case "Authenticate":
					return "<result>OK</result>";
				case "PostData":
					lock (listener)
						Post(shopdata);
					return "<result>OK</result>";
				case "RetrieveData":
					lock (listener)
						return Retrieve(shopdata);
			}
			return Error(2, "Onbekende opdracht " + operation);
		}

		private void Post(XmlElement shopdata)
		{
			foreach (XmlElement table in shopdata.SelectNodes("*[local-name()!='identification']"))
			{
				if (table.Name == "norteto")
				{
					File.WriteAllText(Path.Combine(folder, "norteto.xml"), table.OuterXml);
					continue;
				}
				XmlDocument store = Table(table.Name);
				if (table.SelectSingleNode("cleartable") != null)
					store.DocumentElement.RemoveAll();
				foreach (XmlElement row in table.SelectNodes("row"))
				{
					string action = row.GetAttribute("action");
					if (table.Name == "files")
						PostFile(store, row, action);
					else
						PostRow(store, table.Name, row, action);
				}
				store.Save(Path.Combine(folder, table.Name + ".xml"));
			}
		}

		/// <summary>
		/// Rows are keyed by iid, customers by cboid, files by filename. Rows without an id of their
		/// own (iid 0 or -1, as the link tables send them) are keyed by their values.
		/// </summary>
		private static string Key(string table, XmlElement row)
		{
			string key = table == "customers" ? "cboid" : table == "files" ? "filename" : "iid";
			string value = Text(row, key);
			if (key != "iid" || IntValue(value) > 0)
				return value;
			var values = new StringBuilder();
			foreach (XmlElement column in row.SelectNodes("*"))
				if (Array.IndexOf(new[] { "iid", "ldirty", "ldeleted", "ldirtybo", "limport", "chash" }, column.Name) < 0)
					values.Append(column.Name).Append('=').Append(column.InnerText).Append(';');
			return values.ToString();
		}

		private static int IntValue(string value)
		{
			int i;
			return int.TryParse(value, out i) ? i : 0;
		}

		private static XmlElement Find(XmlDocument store, string table, string key)
		{
			foreach (XmlElement row in store.DocumentElement.SelectNodes("row"))
				if (Key(table, row) == key) return row;
			return null;
		}

		private void PostRow(XmlDocument store, string table, XmlElement row, string action)
		{
			XmlElement existing = Find(store, table, Key(table, row));
			XmlElement rename = row.SelectSingleNode("cboid[@newid]") as XmlElement;
			if (rename != null)
			{
				if (existing != null)
					existing.SelectSingleNode("cboid").InnerText = rename.GetAttribute("newid");
				return;
			}
			if (existing != null)
				store.DocumentElement.RemoveChild(existing);
			if (action == "delete" || action == "del" || (action == "noinsertupdate" && existing == null))
				return;
			XmlElement copy = (XmlElement)store.ImportNode(row, true);
			copy.RemoveAttribute("action");
			store.DocumentElement.AppendChild(copy);
		}

		/// <summary>
		/// A file arrives in parts; it is joined once every part is there.
		/// </summary>
		private void PostFile(XmlDocument store, XmlElement row, string action)
		{
			string name = Text(row, "filename");
			XmlElement existing = Find(store, "files", name);
			if (action == "del")
			{
				if (existing != null) store.DocumentElement.RemoveChild(existing);
				File.Delete(FilePath(name));
				return;
			}
			string parts = Path.Combine(folder, "parts");
			Directory.CreateDirectory(parts);
			string part = Path.Combine(parts, Uri.EscapeDataString(name) + "." + Text(row, "part"));
			File.WriteAllBytes(part, Convert.FromBase64String(Text(row, "contents")));
			int total = int.Parse(Text(row, "totalparts"));
			for (int i = 0; i < total; i++)
				if (!File.Exists(Path.Combine(parts, Uri.EscapeDataString(name) + "." + i))) return;
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath(name)));
			using (var file = File.Create(FilePath(name)))
				for (int i = 0; i < total; i++)
				{
					string p = Path.Combine(parts, Uri.EscapeDataString(name) + "." + i);
					byte[] bytes = File.ReadAllBytes(p);
					file.Write(bytes, 0, bytes.Length);
					File.Delete(p);
				}
			if (existing == null)
				existing = (XmlElement)store.DocumentElement.AppendChild(store.CreateElement("row"));
			existing.InnerXml = "<filename>" + SecurityElement(name) + "</filename><tablename>" + SecurityElement(Text(row, "tablename")) + "</tablename>";
		}

		private string FilePath(string name)
		{
			return Path.Combine(folder, "files", name.Replace('\\', '/').TrimStart('/'));
		}

		/// <summary>
		/// Customers modified at or after the given moment, or every pending order with its lines.
		/// </summary>
		private string Retrieve(XmlElement shopdata)
		{
			XmlElement request = (XmlElement)shopdata.SelectSingleNode("*[local-name()!='identification']");
			if (request == null)
				return Error(3, "Geen tabel gevraagd");
			XmlDocument store = Table(request.Name);
			string since = Text(request, "dmodified").TrimEnd('*');
			var answer = new StringBuilder("<" + request.Name + ">");
			foreach (XmlElement row in store.DocumentElement.SelectNodes("row"))
				if (since == "" || string.CompareOrdinal(Text(row, "dmodified"), since) >= 0)
					answer.Append(row.OuterXml);
			return answer.Append("</" + request.Name + ">").ToString();
		}

		private XmlDocument Table(string name)
		{
			string file = Path.Combine(folder, name + ".xml");
			return File.Exists(file) ? Load(File.ReadAllText(file)) : Load("<" + name + "/>");
		}

		private static XmlDocument Load(string xml)
		{
			var doc = new XmlDocument { XmlResolver = null };
			using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { CheckCharacters = false }))
				doc.Load(reader);
			return doc;
		}

		private static string Text(XmlNode node, string path)
		{
			XmlNode n = node.SelectSingleNode(path);
			return n == null ? "" : n.InnerText;
		}

		private static string SecurityElement(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}

		private static string Error(int code, string description)
		{
			return "<error><code>" + code + "</code><description>" + description + "</description></error>";
		}
	}
}
