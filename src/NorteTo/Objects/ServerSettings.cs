/*
 * Converts the web-shop connection fields to and from a serversettings element with one child
 * element per field, read back from the same element names.
 */
using System;
using MelriNor.Xml;

namespace NorteTo.Objects
{
	/// <summary>
	/// Web-shop service connection details, stored under &lt;serversettings&gt;.
	/// </summary>
	public class ServerSettings
	{
		public string Server;
		public string WSDL;
		public string Guid;
		public string Username;
		public string Password;

		public ServerSettings()
		{
		}

		public Node Serialize()
		{
			return (Serialize(new Document()));
		}

		public Node Serialize(Document doc)
		{
			Node n = doc.CreateElement("serversettings");
			Node c;
			
			c = doc.CreateElement("server");
			c.InnerText = Server;
			n.AppendChild(c);

			c = doc.CreateElement("wsdl");
			c.InnerText = WSDL;
			n.AppendChild(c);

			c = doc.CreateElement("guid");
			c.InnerText = Guid;
			n.AppendChild(c);

			c = doc.CreateElement("username");
			c.InnerText = Username;
			n.AppendChild(c);

			c = doc.CreateElement("password");
			c.InnerText = Password;
			n.AppendChild(c);

			return(n);
		}

		public void Deserialize(Node data)
		{
			Node n = data.SelectSingleNode("serversettings");
			// Without a serversettings element all five fields keep their values, which are null
			// on a new instance.
			if (n == null) return;

			Server   = n.GetText("server");
			WSDL     = n.GetText("wsdl");
			Guid     = n.GetText("guid");
			Username = n.GetText("username");
			Password = n.GetText("password");
		}
	}
}
