/*
 * Unit tests of small helpers that need no shop. They cover the Feedback percentage, SyncSettings
 * read back from XML and from its flag string, CSV character mapping and XML character references,
 * removal from a live node list, a DailyLog after a failed write, and the WSDL queue that keeps
 * posts as files. Tests that touch the disk work in a new temp folder named with a GUID.
 */
using System;
using System.IO;
using NorteTo.Helpers;
using NorteTo.Objects;
using Xunit;

namespace NorteTo.Tests
{
	public class CoreTests
	{
		[Fact]
		public void FeedbackComputesPercentageOnlyWhenAskedAndKeeps100ForCompletion()
		{
			// Passing -2 as the percentage asks for it to be computed from the counts, truncated:
			// 1 of 4 gives 25.
			Assert.Equal(25, new Feedback(Feedback.Actions.IntermediateUpdate, "t", -2, "x", 1, 4).Percentage);
			// 199 of 200 is 99.5 and is cut to 99, so 100 only ever means done.
			Assert.Equal(99, new Feedback(Feedback.Actions.IntermediateUpdate, "t", -2, "x", 199, 200).Percentage);
			Assert.Equal(100, new Feedback(Feedback.Actions.IntermediateUpdate, "t", -2, "x", 200, 200).Percentage);
			// A count past the total is capped at 100.
			Assert.Equal(100, new Feedback(Feedback.Actions.IntermediateUpdate, "t", -2, "x", 300, 200).Percentage);
			// With a total of 0 nothing is computed and the -2 is kept as given.
			Assert.Equal(-2, new Feedback(Feedback.Actions.IntermediateUpdate, "t", -2, "x", 1, 0).Percentage);
			// Without counts the percentage given (-1) stays, and both counts default to -1.
			var f = new Feedback(Feedback.Actions.Error, "t", -1, "x");
			Assert.Equal(-1, f.Percentage);
			Assert.Equal(-1, f.CurrentItem);
			Assert.Equal(-1, f.TotalItems);
		}

		[Fact]
		public void SyncSettingsRoundTripThroughXml()
		{
			var settings = new SyncSettings { BatchSize = 2048, LastSyncDate = "2026-01-02T03:04:05" };
			settings.AutoApprove = new MelriNor.Xml.Document("<autoapprove><payment method=\"ideal\" submethod=\"*\" status=\"paid\" extra=\"x\"/></autoapprove>").SelectSingleNode("autoapprove");
			var doc = new MelriNor.Xml.Document("<shop/>");
			doc.SelectSingleNode("shop").AppendChild(settings.Serialize(doc));

			var read = new SyncSettings();
			read.Deserialize(doc.SelectSingleNode("shop"));
			Assert.Equal(2048, read.BatchSize);
			Assert.Equal("2026-01-02T03:04:05", read.LastSyncDate);
			// LSD_CustomerDownload is not set on the written object, yet it reads back as
			// 1980-01-01 and not as LastSyncDate. By the fallback checked below, that means it was
			// written with a value rather than left empty.
			Assert.Equal("1980-01-01T00:00:00", read.LSD_CustomerDownload);
			Assert.Equal("paid", read.AutoApprove.SelectSingleNode("payment").GetAttribute("status"));
			// Only known attributes survive: extra comes back empty.
			Assert.Equal("", read.AutoApprove.SelectSingleNode("payment").GetAttribute("extra"));

			// A missing or unparsable batch size falls back to 1024; an empty download date to LastSyncDate.
			read.Deserialize(new MelriNor.Xml.Document("<shop><syncsettings><batchsize>x</batchsize><lastsyncdate>2020-01-01T00:00:00</lastsyncdate></syncsettings></shop>").SelectSingleNode("shop"));
			// The same object is read again; the batch size "x" falls back to 1024.
			Assert.Equal(1024, read.BatchSize);
			Assert.Equal("2020-01-01T00:00:00", read.LSD_CustomerDownload);
		}

		[Fact]
		public void SyncFlagsTravelThroughTheirString()
		{
			var settings = new SyncSettings { BOSync = false, WSSyncFilesUp = false, BOSyncArticlesEx = false };
			string flags = settings.FlagsToString();
			// Flags that are off get a ~ prefix, and flags are separated by ", ", in a fixed order
			// starting with BO.
			Assert.StartsWith("~BO, BO-ExportOrders", flags);
			Assert.EndsWith("~WW-ExportFiles", flags);

			var read = new SyncSettings();
			read.StringToFlags(flags);
			Assert.False(read.BOSync);
			Assert.False(read.WSSyncFilesUp);
			Assert.False(read.BOSyncArticlesEx);
			Assert.True(read.WSSyncOrdersDn);
			// Names are trimmed and matched without case, unknown names are skipped, and flags not
			// named keep their value, which is why WSSyncFilesUp stays false.
			read.StringToFlags(" bo , unknown");
			Assert.True(read.BOSync);
			Assert.False(read.WSSyncFilesUp);
		}

		[Fact]
		public void CsvMapcharsAndXmlCharacterReferencesKeepTheirCharacters()
		{
			// srcvalue is the two characters backslash and t, standing for a tab.
			var settings = new MelriNor.Xml.Document("<fieldencoding><encloser>\"</encloser><mapchars><mapchar srcvalue=\"\\t\" dstvalue=\"[tab]\"/></mapchars></fieldencoding>").SelectSingleNode("fieldencoding");
			string csv = Utils.ValueToCSV("a\tb", settings);
			Assert.Equal("\"a[tab]b\"", csv);
			// CSVToValue strips the encloser and maps [tab] back to a tab.
			Assert.Equal("a\tb", Utils.CSVToValue(csv, settings));

			// é becomes &#233;. U+1F600 becomes the single reference &#128512; for the whole code
			// point, not two references for its surrogate halves.
			Assert.Equal("caf&#233; &#128512;", Utils.EncodeNonASCIIXml("caf\u00e9 \U0001F600"));
		}

		[Fact]
		public void RemoveAllTakesEveryChildOfALiveList()
		{
			var doc = new MelriNor.Xml.Document("<xml><a/><b/><c/><d/></xml>");
			// Removing children while walking a live list forward would skip every other one; all
			// four must go.
			doc.SelectSingleNode("xml").ChildNodes.RemoveAll();
			Assert.Equal("<xml></xml>", doc.SelectSingleNode("xml").OuterXml);
		}

		[Fact]
		public void ALogWriteThatFailsLeavesTheLogToOtherThreads()
		{
			string dir = Path.Combine(Path.GetTempPath(), "nortetolog" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// a folder where the day's file should be: the write fails after the mutex was taken
			var broken = new NorveVo.Log.DailyLog("broken", dir);
			// A folder made at the day's file path makes broken's write fail.
			Directory.CreateDirectory(broken.fileName.Replace('\\', '/'));
			broken.Write("lost");

			var log = new NorveVo.Log.DailyLog("good", dir);
			// The write runs on another thread: a mutex still owned by the test thread would let
			// that thread in again, so only a different thread shows that the failed write
			// released it.
			var other = new System.Threading.Thread(() => log.Write("kept"));
			other.Start();
			other.Join();
			Assert.Contains("kept", File.ReadAllText(log.fileName.Replace('\\', '/')));
		}

		[Fact]
		public void WsdlQueuesPostsAsFilesAndListsThemInPostingOrder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "nortetoqueue" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				// With LocalPath set, PostData answers OK without a server and keeps each post as
				// a file in that folder.
				var wsdl = new WSDL { LocalPath = dir };
				for (int i = 0; i < 5; i++)
					Assert.Equal("<result>OK</result>", wsdl.PostData("<shopdata>" + i + "</shopdata>"));
				// A file in the folder that PostData did not write must not be listed.
				File.WriteAllText(Path.Combine(dir, "other.xml"), "x");

				// Reading back post i from position i checks that the files come out in the order
				// they were posted.
				FileInfo[] files = wsdl.GetFiles();
				Assert.Equal(5, files.Length);
				for (int i = 0; i < files.Length; i++)
					Assert.Equal("<shopdata>" + i + "</shopdata>", File.ReadAllText(files[i].FullName));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
