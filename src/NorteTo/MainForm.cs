using System;
using System.Windows.Forms;

namespace NorteTo
{
	/// <summary>
	/// The main window of NorteTo.
	/// </summary>
	public class MainForm : Form
	{
		public MainForm()
		{
			InitializeComponent();
			this.Icon = new System.Drawing.Icon(GetType(), "Application.ico");
			Application.Instance.frm = this;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size(680, 540);
			this.Name = "MainForm";
			this.Text = "NorteTo";
			this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
			this.ResumeLayout(false);
		}

		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			Application.Instance.Close();
		}
	}
}
