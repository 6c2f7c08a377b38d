/*
 * Settings dialog for one shop. The constructor copies the shop's server, local and sync settings
 * into text boxes and an auto-approve grid, and btnOK_Click copies them back before Serialize
 * saves them. The OK button has no DialogResult of its own, so the form stays open when a rename
 * fails. It closes only once btnOK_Click sets DialogResult. AddField places the text boxes by
 * column and row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MelriNor.Xml;

namespace NorteTo.UI
{
	/// <summary>
	/// The settings of one shop, as settings.xml stores them. OK changes the shop in place, renames
	/// it when its name changed, and saves it; Cancel changes nothing.
	/// </summary>
	public class Instellingen : Form
	{
		private NorteTo.Objects.Shop shop;
		private TextBox txtName, txtServer, txtWSDL, txtGuid, txtUsername, txtPassword, txtWebAddress, txtSenderEmail;
		private TextBox txtDataPath, txtImagePath, txtJpegQuality, txtCANFormat, txtBatchSize;
		private CheckBox chkUseCAN;
		private DataGridView gridAutoApprove;
		private Button btnOK;
		private Button btnCancel;

		public Instellingen(NorteTo.Objects.Shop shop)
		{
			InitializeComponent();
			this.shop = shop;
			this.txtName.Text = shop.Name;
			this.txtServer.Text = shop.serversettings.Server;
			this.txtWSDL.Text = shop.serversettings.WSDL;
			this.txtGuid.Text = shop.serversettings.Guid;
			this.txtUsername.Text = shop.serversettings.Username;
			this.txtPassword.Text = shop.serversettings.Password;
			this.txtWebAddress.Text = shop.WebAddress;
			this.txtSenderEmail.Text = shop.SenderEmail;
			this.txtDataPath.Text = shop.localsettings.DataPath;
			this.txtImagePath.Text = shop.localsettings.ImagePath;
			this.txtJpegQuality.Text = shop.localsettings.JpegQuality.ToString();
			this.chkUseCAN.Checked = shop.localsettings.UseCAN;
			this.txtCANFormat.Text = shop.localsettings.CANFormat;
			this.txtBatchSize.Text = shop.syncsettings.BatchSize.ToString();
			// Each payment rule in AutoApprove becomes one grid row of method, submethod and
			// status. A null AutoApprove leaves the grid empty.
			if (shop.syncsettings.AutoApprove != null)
			{
				foreach (Node payment in shop.syncsettings.AutoApprove.SelectNodes("payment"))
				{
					this.gridAutoApprove.Rows.Add(payment.GetAttribute("method"), payment.GetAttribute("submethod"), payment.GetAttribute("status"));
				}
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// A rename is tried only when the trimmed name differs from the current one. If it
			// fails, nothing else is written back, so the shop keeps its earlier settings.
			if (this.txtName.Text.Trim() != this.shop.Name && !this.shop.Rename(this.txtName.Text))
			{
				MessageBox.Show("De naam \"" + this.txtName.Text + "\" is ongeldig of al in gebruik.");
				return;
			}
			this.shop.serversettings.Server = this.txtServer.Text;
			this.shop.serversettings.WSDL = this.txtWSDL.Text;
			this.shop.serversettings.Guid = this.txtGuid.Text;
			this.shop.serversettings.Username = this.txtUsername.Text;
			this.shop.serversettings.Password = this.txtPassword.Text;
			this.shop.WebAddress = this.txtWebAddress.Text;
			this.shop.SenderEmail = this.txtSenderEmail.Text;
			this.shop.localsettings.DataPath = this.txtDataPath.Text;
			this.shop.localsettings.ImagePath = this.txtImagePath.Text;
			this.shop.localsettings.JpegQuality = NorteTo.Helpers.Misc.StringToInt(this.txtJpegQuality.Text);
			this.shop.localsettings.UseCAN = this.chkUseCAN.Checked;
			this.shop.localsettings.CANFormat = this.txtCANFormat.Text;
			this.shop.syncsettings.BatchSize = NorteTo.Helpers.Misc.StringToInt(this.txtBatchSize.Text);
			// Rules are compared with the lower-cased payment of an order, so they are stored in
			// lower case.
			Document rules = new Document("<autoapprove/>");
			foreach (DataGridViewRow row in this.gridAutoApprove.Rows)
			{
				// The grid's empty new-entry row is skipped so it never becomes a rule.
				if (row.IsNewRow) continue;
				Node payment = rules.SelectSingleNode("autoapprove").AppendChild("payment");
				// Convert.ToString turns a null cell value into an empty string, so ToLower does
				// not fail on an empty cell.
				payment.SetAttribute("method", Convert.ToString(row.Cells[0].Value).ToLower());
				payment.SetAttribute("submethod", Convert.ToString(row.Cells[1].Value).ToLower());
				payment.SetAttribute("status", Convert.ToString(row.Cells[2].Value).ToLower());
			}
			// With no rows, the setting becomes null rather than an empty autoapprove node, which
			// matches the null check in the constructor.
			this.shop.syncsettings.AutoApprove = rules.SelectSingleNode("autoapprove/payment") == null ? null : rules.SelectSingleNode("autoapprove");
			this.shop.Serialize();
			// Setting DialogResult closes the modal dialog, and this line is reached only after
			// Serialize.
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// A label and its text box on the given row of the given column.
		/// </summary>
		private TextBox AddField(string title, int column, int row)
		{
			Label label = new Label();
			label.AutoSize = true;
			// Columns are 320 pixels apart and rows 26 pixels apart. For example, column 1, row 2
			// puts the label at (332, 67) and its box at (445, 64). chkUseCAN sits at (445, 116),
			// the box position of column 1, row 4, which AddField leaves free.
			label.Location = new Point(12 + column * 320, 15 + row * 26);
			label.Text = title;
			TextBox textBox = new TextBox();
			textBox.Location = new Point(125 + column * 320, 12 + row * 26);
			textBox.Size = new Size(185, 20);
			this.Controls.Add(label);
			this.Controls.Add(textBox);
			return textBox;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.txtName = AddField("Naam", 0, 0);
			this.txtName.Name = "txtName";
			this.txtServer = AddField("Server", 0, 1);
			this.txtServer.Name = "txtServer";
			this.txtWSDL = AddField("WSDL", 0, 2);
			this.txtWSDL.Name = "txtWSDL";
			this.txtGuid = AddField("GUID", 0, 3);
			this.txtGuid.Name = "txtGuid";
			this.txtUsername = AddField("Gebruikersnaam", 0, 4);
			this.txtUsername.Name = "txtUsername";
			this.txtPassword = AddField("Wachtwoord", 0, 5);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtWebAddress = AddField("Webadres", 0, 6);
			this.txtWebAddress.Name = "txtWebAddress";
			this.txtSenderEmail = AddField("Afzender e-mail", 0, 7);
			this.txtSenderEmail.Name = "txtSenderEmail";
			this.txtDataPath = AddField("Back-office map", 1, 0);
			this.txtDataPath.Name = "txtDataPath";
			this.txtImagePath = AddField("Afbeeldingen map", 1, 1);
			this.txtImagePath.Name = "txtImagePath";
			this.txtJpegQuality = AddField("JPEG kwaliteit", 1, 2);
			this.txtJpegQuality.Name = "txtJpegQuality";
			this.txtCANFormat = AddField("Debiteurnummer", 1, 3);
			this.txtCANFormat.Name = "txtCANFormat";
			this.txtBatchSize = AddField("Batchgrootte", 1, 5);
			this.txtBatchSize.Name = "txtBatchSize";
			// 
			// chkUseCAN
			// 
			this.chkUseCAN = new CheckBox();
			this.chkUseCAN.Location = new Point(445, 116);
			this.chkUseCAN.Name = "chkUseCAN";
			this.chkUseCAN.Size = new Size(185, 20);
			this.chkUseCAN.Text = "Automatisch nummeren";
			// 
			// gridAutoApprove
			// 
			this.gridAutoApprove = new DataGridView();
			this.gridAutoApprove.Columns.Add("method", "Betaalmethode");
			this.gridAutoApprove.Columns.Add("submethod", "Submethode");
			this.gridAutoApprove.Columns.Add("status", "Status");
			this.gridAutoApprove.Location = new Point(332, 190);
			this.gridAutoApprove.Name = "gridAutoApprove";
			this.gridAutoApprove.Size = new Size(298, 70);
			Label lblAutoApprove = new Label();
			lblAutoApprove.AutoSize = true;
			lblAutoApprove.Location = new Point(332, 172);
			lblAutoApprove.Text = "Orders automatisch goedkeuren bij betaling";
			this.Controls.Add(lblAutoApprove);
			// 
			// btnOK
			// 
			this.btnOK = new Button();
			this.btnOK.Location = new Point(474, 270);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel = new Button();
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(555, 270);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.Text = "Annuleren";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// Instellingen
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(642, 305);
			this.Controls.Add(this.chkUseCAN);
			this.Controls.Add(this.gridAutoApprove);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "Instellingen";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Instellingen";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
