/*
 * A dialog that asks for a customer id and an SMTP virtual server number, both prefilled with "1".
 * Clicking OK copies the trimmed texts into Config; Cancel leaves Config as it was.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Selsano.IMDB.Service
{
	/// <summary>
	/// Installer dialog that asks for the customer id and the SMTP virtual server number; its Config
	/// holds them under the keys ProjectInstaller reads.
	/// </summary>
	public class Configuration : Form
	{
		private TextBox txtCustomerId = new TextBox();
		private TextBox txtSmtpNumber = new TextBox();
		/// <summary>
		/// This stays empty until OK is clicked. After Cancel or closing the window it holds no
		/// keys, so a caller should check the dialog result before reading it.
		/// </summary>
		private Dictionary<string, string> config = new Dictionary<string, string>();

		public Configuration()
		{
			this.Text = "soltalor IMDB Configuration";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ClientSize = new System.Drawing.Size(300, 120);
			// The rows sit 30 pixels apart (tops 12 and 42). Each label is placed 3 pixels lower
			// than its box so the texts line up.
			AddRow("Customer ID:", txtCustomerId, "1", 12);
			AddRow("SMTP virtual server:", txtSmtpNumber, "1", 42);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(130, 80, 75, 25);
			// Pressing Enter runs this handler too, through AcceptButton, so either way Config is
			// filled before the dialog closes with OK.
			btnOK.Click += new EventHandler(btnOK_Click);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(215, 80, 75, 25);
			this.Controls.Add(btnOK);
			this.Controls.Add(btnCancel);
			this.AcceptButton = btnOK;
			this.CancelButton = btnCancel;
		}

		public Dictionary<string, string> Config
		{
			get { return config; }
		}

		private void AddRow(string label, TextBox box, string value, int top)
		{
			Label lbl = new Label();
			lbl.Text = label;
			lbl.SetBounds(10, top + 3, 130, 20);
			box.Text = value;
			box.SetBounds(145, top, 145, 20);
			this.Controls.Add(lbl);
			this.Controls.Add(box);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The values are stored trimmed but not checked. An emptied box gives an empty string,
			// not a missing key.
			config["GUID"] = txtCustomerId.Text.Trim();
			config["SMTP#"] = txtSmtpNumber.Text.Trim();
		}
	}
}
