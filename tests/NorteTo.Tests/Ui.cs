using System;
using System.Reflection;
using System.Windows.Forms;

namespace NorteTo.Tests
{
	/// <summary>
	/// Drives the forms as a user does: types into controls found by name, clicks menu items and
	/// buttons, and answers the modal dialogs they open.
	/// </summary>
	public static class Ui
	{
		public static T Find<T>(Control root, string name) where T : Control
		{
			return (T)root.Controls.Find(name, true)[0];
		}

		public static void Click(Form form, string menuText)
		{
			foreach (ToolStripMenuItem top in form.MainMenuStrip.Items)
				foreach (ToolStripItem item in top.DropDownItems)
					if (item.Text == menuText) { item.PerformClick(); return; }
			throw new ArgumentException(menuText);
		}

		/// <summary>
		/// Runs act on the next form of type T (or message box) to be shown; act closes it.
		/// </summary>
		public static void Answer<T>(Action<T> act) where T : Form
		{
			Answer<T>(act, typeof(T));
		}

		/// <summary>
		/// Runs act on the next form with the given caption to be shown.
		/// </summary>
		public static void Answer(string caption, Action<Form> act)
		{
			Answer<Form>(act, typeof(Form), caption);
		}

		private static void Answer<T>(Action<T> act, Type type, string caption = null) where T : Form
		{
			var timer = new Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				foreach (Form form in System.Windows.Forms.Application.OpenForms)
				{
					if (type.IsInstanceOfType(form) && form.Visible && (caption == null || form.Text == caption))
					{
						timer.Stop();
						act((T)form);
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Answers the next message box with the button of the given result (Mono's message box
		/// names its buttons after them).
		/// </summary>
		public static void AnswerMessageBox(DialogResult result)
		{
			Answer<Form>(form =>
			{
				foreach (Control control in form.Controls)
					if (control is Button && control.Text == result.ToString()) ((Button)control).PerformClick();
			}, typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic));
		}

		public static void DoubleClickRow(DataGridView grid, int row)
		{
			typeof(DataGridView).GetMethod("OnCellMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0)) });
		}

		/// <summary>
		/// Selects a row and picks an item of the context menu the form builds for it, as a right
		/// click does.
		/// </summary>
		public static void ContextMenu(NorteTo.UI.frmTable form, int row, string itemText)
		{
			var flags = BindingFlags.NonPublic | BindingFlags.Instance;
			var grid = Find<DataGridView>(form, "tableGrid1");
			grid.ClearSelection();
			grid.Rows[row].Selected = true;
			int iid = ((System.Collections.Generic.List<int>)typeof(NorteTo.UI.frmTable).GetField("iids", flags).GetValue(form))[row];
			typeof(NorteTo.UI.frmTable).GetField("selectedID", flags).SetValue(form, iid);
			var menu = (System.Windows.Forms.ContextMenu)form.GetType().GetMethod("GetContextMenu", flags).Invoke(form, new object[] { iid });
			foreach (MenuItem item in menu.MenuItems)
				if (item.Text == itemText) { item.PerformClick(); return; }
			throw new ArgumentException(itemText);
		}

		/// <summary>
		/// Answers the next file dialog with a file name and its Open button.
		/// </summary>
		public static void AnswerFileDialog(string path)
		{
			Answer<Form>(form =>
			{
				foreach (Control control in form.Controls)
					if (control.GetType() == typeof(ComboBox) && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown) control.Text = path;
				foreach (Control control in form.Controls)
					if (control is Button && control.Text == "Open") ((Button)control).PerformClick();
			}, typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic));
		}

		/// <summary>
		/// Runs a menu handler of a form that builds its menus itself, as a pick from that menu.
		/// </summary>
		public static void Pick(object form, string handler, string field = null, object value = null)
		{
			var flags = BindingFlags.NonPublic | BindingFlags.Instance;
			if (field != null) form.GetType().GetField(field, flags).SetValue(form, value);
			form.GetType().GetMethod(handler, flags).Invoke(form, new object[] { null, EventArgs.Empty });
		}
	}
}
