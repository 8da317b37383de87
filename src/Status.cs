/*
 * Puts a caller's message into a label in a fixed dialog; OK carries DialogResult.OK and is the
 * accept button, so Enter closes the dialog.
 */
using System;
using System.Windows.Forms;

namespace DocuPagePro
{
	//******************************************************************
	//
	// Shows a message; OK closes.
	//
	//******************************************************************
	public class Status : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button cmdOK;

		public Status(string message)
		{
			InitializeComponent();
			lblMessage.Text = message;
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(376, 80);
			this.lblMessage.TabIndex = 0;
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(162, 100);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(75, 24);
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			// 
			// Status
			// 
			this.AcceptButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(400, 136);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.cmdOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Status";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DocuPagePro";
			this.ResumeLayout(false);
		}
	}
}
