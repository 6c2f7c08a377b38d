/*
 * Holds per-shop local options and converts them to and from a localsettings XML element, where
 * the CAN fields sit together inside a customerautonumber element with a use attribute and
 * lastnumber and format children. Serialize and Deserialize use the same element paths.
 */
using MelriNor.Xml;

namespace NorteTo.Objects
{
	public class LocalSettings
	{
		public string DataPath;
		public string ImagePath;
		public int JpegQuality = 85;
		public bool UseCAN;
		public int CANLastNumber;
		public string RaapLijstFilename = "";

		private string _CANFormat = "";

		public LocalSettings()
		{
		}

		public string CANFormat
		{
			get {
				// An empty format reads as "{0}", so String.Format gives the bare number, e.g. 42
				// becomes "42"; a format such as "K{0:00000}" would give "K00042".
				return (_CANFormat == "" ? "{0}" : _CANFormat);
				}
			set {
				_CANFormat = value;
				}
		}

		public Node Serialize()
		{
			return (Serialize(new Document()));
		}

		public Node Serialize(Document doc)
		{
			Node n = doc.CreateElement("localsettings");
			Node c;

			c = doc.CreateElement("jpegquality");
			c.InnerText = JpegQuality.ToString();
			n.AppendChild(c);

			c = doc.CreateElement("raaplijstfilename");
			c.InnerText = RaapLijstFilename;
			n.AppendChild(c);

			c = doc.CreateElement("datapath");
			c.InnerText = DataPath;
			n.AppendChild(c);

			c = doc.CreateElement("imagepath");
			c.InnerText = ImagePath;
			n.AppendChild(c);

			c = doc.CreateElement("customerautonumber");
			c.SetAttribute("use", (UseCAN) ? "true" : "false");
			n.AppendChild(c);

			Node n2 = doc.CreateElement("lastnumber");
			n2.InnerText = CANLastNumber.ToString();
			c.AppendChild(n2);

			n2 = doc.CreateElement("format");
			// Written through the getter, so an unset format is stored as "{0}".
			n2.InnerText = CANFormat;
			c.AppendChild(n2);

			return(n);
		}

		public void Deserialize(Node data)
		{
			Node n = data.SelectSingleNode("localsettings");
			// Without a localsettings element every field keeps its current value.
			if (n == null) return;

			JpegQuality = n.GetInt("jpegquality");
			RaapLijstFilename = n.GetText("raaplijstfilename");
			DataPath = n.GetText("datapath");
			ImagePath = n.GetText("imagepath");
			// Only the exact text "true" turns the option on; any other text turns it off.
			UseCAN = (n.GetText("customerautonumber/@use") == "true" ? true : false);
			CANLastNumber = n.GetInt("customerautonumber/lastnumber");
			CANFormat     = n.GetText("customerautonumber/format");
		}
	}
}
