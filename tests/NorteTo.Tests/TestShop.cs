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
			return new Shop(name);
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
