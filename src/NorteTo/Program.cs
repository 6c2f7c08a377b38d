using System;

namespace NorteTo
{
	/// <summary>
	/// Start of the program: the main window, or an unattended run with -sync or -script.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "-sync")
			{
				NonUI.Script.SynchroniseShop(args[1]);
				return 0;
			}
			if (args.Length == 2 && args[0] == "-script")
			{
				return NonUI.Script.RunScript(args[1]) ? 0 : 1;
			}
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.Run(new MainForm());
			return 0;
		}
	}
}
