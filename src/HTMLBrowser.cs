/*
 * Opens the given file as a read-only stream and hands it to a WebBrowser that fills the whole
 * form; the window caption shows the path.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DocuPagePro
{
	//******************************************************************
	//
	// Shows an HTML report (proof, send data, load report).
	//
	//******************************************************************
	public class HTMLBrowser : System.Windows.Forms.Form
	{
		private System.Windows.Forms.WebBrowser webBrowser1;

		public HTMLBrowser(string path)
		{
			InitializeComponent();
			this.Text = path;
			// A FileStream lets the report paths built with '\' resolve.
			webBrowser1.DocumentStream = new FileStream(path, FileMode.Open, FileAccess.Read);
		}

		private void InitializeComponent()
		{
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Name = "webBrowser1";
			// 
			// HTMLBrowser
			// 
			this.ClientSize = new System.Drawing.Size(800, 600);
			this.Controls.Add(this.webBrowser1);
			this.Name = "HTMLBrowser";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
