/*
 * Runs as a status window with no control box while a loop on the UI thread does the work. The
 * loop writes the three labels through the setters, and it has to poll pCancel itself, because the
 * Cancel click only raises a flag and stops nothing directly.
 */
using System;
using System.Windows.Forms;

namespace DocuPagePro
{
	//******************************************************************
	//
	// Shown while the scripts load. The loading loop never yields, so
	// each value set lets pending events through, Cancel's click among
	// them.
	//
	//******************************************************************
	public class frmLoadDSXStatus : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblLoadFile;
		private System.Windows.Forms.Label lblLoadStatus;
		private System.Windows.Forms.Label lblLoadCount;
		private System.Windows.Forms.Button cmdCancel;

		private bool bCancel = false;

		public frmLoadDSXStatus()
		{
			InitializeComponent();
		}

		public string pLoadFile
		{
			get { return lblLoadFile.Text; }
			set { lblLoadFile.Text = value; System.Windows.Forms.Application.DoEvents(); }
		}

		public string pLoadStatus
		{
			get { return lblLoadStatus.Text; }
			set { lblLoadStatus.Text = value; System.Windows.Forms.Application.DoEvents(); }
		}

		public string pLoadCount
		{
			get { return lblLoadCount.Text; }
			set { lblLoadCount.Text = value; System.Windows.Forms.Application.DoEvents(); }
		}

		/// <summary>
		/// Set by Cancel; the loading stops after the current script.
		/// </summary>
		public bool pCancel
		{
			get { return bCancel; }
		}

		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// The flag is never cleared, so one instance of this form serves one run of the load.
			bCancel = true;
			lblLoadStatus.Text = "Cancelling...";
		}

		private void InitializeComponent()
		{
			this.lblLoadFile = new System.Windows.Forms.Label();
			this.lblLoadStatus = new System.Windows.Forms.Label();
			this.lblLoadCount = new System.Windows.Forms.Label();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblLoadFile
			// 
			this.lblLoadFile.Location = new System.Drawing.Point(12, 12);
			this.lblLoadFile.Name = "lblLoadFile";
			this.lblLoadFile.Size = new System.Drawing.Size(416, 32);
			// 
			// lblLoadStatus
			// 
			this.lblLoadStatus.Location = new System.Drawing.Point(12, 48);
			this.lblLoadStatus.Name = "lblLoadStatus";
			this.lblLoadStatus.Size = new System.Drawing.Size(416, 20);
			// 
			// lblLoadCount
			// 
			this.lblLoadCount.Location = new System.Drawing.Point(12, 72);
			this.lblLoadCount.Name = "lblLoadCount";
			this.lblLoadCount.Size = new System.Drawing.Size(416, 20);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Location = new System.Drawing.Point(182, 100);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 24);
			this.cmdCancel.TabIndex = 0;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// frmLoadDSXStatus
			// 
			this.ClientSize = new System.Drawing.Size(440, 136);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lblLoadFile,
            this.lblLoadStatus,
            this.lblLoadCount,
            this.cmdCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmLoadDSXStatus";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Loading";
			this.ResumeLayout(false);
		}
	}
}
