using System;
using System.Reflection;
using System.Windows.Forms;

namespace DocuPagePro
{
	//******************************************************************
	//
	// The About box: the program's name, version and copyright, as the
	// assembly states them.
	//
	//******************************************************************
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblProduct;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Button cmdOK;

		public About()
		{
			InitializeComponent();
			Assembly asm = Assembly.GetExecutingAssembly();
			lblProduct.Text = System.Windows.Forms.Application.ProductName;
			lblVersion.Text = "Version " + asm.GetName().Version.ToString();
			lblCopyright.Text = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute))).Copyright;
			// The caption reuses the product label's text, so this line has to come after the line
			// that fills that label.
			this.Text = "About " + lblProduct.Text;
		}

		private void InitializeComponent()
		{
			this.lblProduct = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.cmdOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblProduct
			// 
			this.lblProduct.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
			this.lblProduct.Location = new System.Drawing.Point(12, 12);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(296, 20);
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(12, 36);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(296, 20);
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(12, 60);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(296, 20);
			// 
			// cmdOK
			// 
			this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOK.Location = new System.Drawing.Point(122, 92);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(75, 24);
			this.cmdOK.TabIndex = 0;
			this.cmdOK.Text = "OK";
			// 
			// About
			// 
			this.AcceptButton = this.cmdOK;
			this.ClientSize = new System.Drawing.Size(320, 128);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lblProduct,
            this.lblVersion,
            this.lblCopyright,
            this.cmdOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
