using System;
using System.IO;
using NorteTo.Objects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorteTo.Tests
{
	/// <summary>
	/// Points the program at a data folder of its own, with the empty-shop template that ships
	/// with it, and makes shops there as the program does. The folder stays: a shop writes its
	/// settings again when it is collected.
	/// </summary>
	public static class TestShop
	{
		private static int count;
		// Shops stay referenced: a collected shop closes its database and writes its settings.
		private static readonly System.Collections.Generic.List<Shop> shops = new System.Collections.Generic.List<Shop>();

		public static string DataFolder
		{
			get
			{
				var app = Application.Instance;
				if (!app.BasePath.StartsWith(Path.GetTempPath()))
				{
					app.BasePath = Path.Combine(Path.GetTempPath(), "norteto-tests-" + Guid.NewGuid().ToString("N"));
					app.BasePathShops = app.BasePath + "\\Shops";
					Directory.CreateDirectory(app.BasePath + "/Shops");
					CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Empty Structures"), app.BasePath + "/Empty Structures");
				}
				return app.BasePath;
			}
		}

		public static Shop Create()
		{
			string name = "shop" + (++count) + DateTime.Now.Ticks;
			Assert.NotNull(DataFolder);
			Assert.True(Shop.CreateShop(name));
			var shop = new Shop(name);
			// A failed assertion can leave a connection open; its finalizer must not end the run.
			GC.SuppressFinalize(shop.db);
			shops.Add(shop);
			return shop;
		}

		public static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
			foreach (string dir in Directory.GetDirectories(from))
				CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}
}

namespace NorteTo.Tests
{
	public static class BackOfficeShop
	{
		/// <summary>
		/// A shop whose filters.xml and back-office folder come from Data/, with the web half off.
		/// </summary>
		public static Shop Create()
		{
			Shop shop = TestShop.Create();
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
			string shopFolder = shop.path.Replace('\\', '/');
			File.WriteAllText(shopFolder + "/filters.xml", File.ReadAllText(Path.Combine(data, "filters.xml")).Replace("DATAPATH", shop.path + "\\bo"));
			TestShop.CopyFolder(Path.Combine(data, "bo"), shopFolder + "/bo");
			shop.localsettings.DataPath = shop.path + "\\bo";
			shop.syncsettings.WSSync = false;
			shop.Serialize();
			shop.db.OpenConnection();
			shop.db.QueryScalar("INSERT INTO webgroups (iid, cdesc, iparent) VALUES (1, 'Meubels', 0)");
			shop.db.QueryScalar("INSERT INTO webgroups (iid, cdesc, iparent) VALUES (2, 'Stoelen', 1)");
			shop.db.CloseConnection();
			return shop;
		}

		/// <summary>
		/// Runs a sync as the program does, inside an open connection.
		/// </summary>
		public static Feedbacks Sync(Shop shop)
		{
			var feedback = new Feedbacks();
			shop.db.OpenConnection();
			shop.Synchronise(feedback);
			shop.db.CloseConnection();
			return feedback;
		}

		public static string BoFile(Shop shop, string name)
		{
			return shop.path.Replace('\\', '/') + "/bo/" + name;
		}
	}
}
