/*
 * The caller sets pTemplatePath, and pTitle if wanted, then calls LoadTemplates before showing the
 * dialog. OK copies the trimmed combo text into pTemplate, so a name the list does not hold still
 * reaches the caller, while Cancel leaves pTemplate at its initial "".
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DocuPagePro
{
	//******************************************************************
	//
	// Picks a template of the template folder by name. A name can also
	// be typed, so that Template > Edit can create a new template.
	//
	//******************************************************************
	public class TemplateSelect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbTemplates;
		private System.Windows.Forms.Button cmdOK;
		private System.Windows.Forms.Button cmdCancel;

		private string strTemplatePath = "";
		private string strTemplate = "";

		public TemplateSelect()
		{
			InitializeComponent();
		}

		public string pTemplatePath
		{
			get { return strTemplatePath; }
			set { strTemplatePath = value; }
		}

		public string pTitle
		{
			get { return this.Text; }
			set { this.Text = value; }
		}

		/// <summary>
		/// The chosen or typed name, "" when cancelled.
		/// </summary>
		public string pTemplate
		{
			get { return strTemplate; }
		}

		//******************************************************************
		//
		// Lists the templates of the folder, by name without .xml.
		//
		//******************************************************************
		public void LoadTemplates()
		{
			// The list is cleared first, so a repeated call does not list names twice.
			cmbTemplates.Items.Clear();
			// A folder that does not exist leaves the list empty, but a name can still be typed.
			if (!Directory.Exists(strTemplatePath)) return;
			string[] files = Directory.GetFiles(strTemplatePath, "*.xml");
			// All paths share one folder, so sorting the full paths orders them by file name.
			Array.Sort(files);
			foreach (string f in files)
			{
				cmbTemplates.Items.Add(Path.GetFileNameWithoutExtension(f));
			}
			if (cmbTemplates.Items.Count > 0)
				cmbTemplates.SelectedIndex = 0;
		}

		private void cmdOK_Click(object sender, System.EventArgs e)
		{
			// A blank box also gives "", the same value a cancel leaves.
			strTemplate = cmbTemplates.Text.Trim();
			this.Close();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.cmbTemplates = new System.Windows.Forms.ComboBox();
			this.cmdOK = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 20);
			this.label1.Text = "Template:";
			// 
			// cmbTemplates
			// 
			this.cmbTemplates.Location = new System.Drawing.Point(12, 34);
			this.cmbTemplates.Name = "cmbTemplates";
			this.cmbTemplates.Size = new System.Drawing.Size(296, 21);
			this.cmbTemplates.TabIndex = 0;
			// 
			// cmdOK
			// 
			this.cmdOK.Location = new System.Drawing.Point(152, 68);
			this.cmdOK.Name = "cmdOK";
			this.cmdOK.Size = new System.Drawing.Size(75, 24);
			this.cmdOK.TabIndex = 1;
			this.cmdOK.Text = "OK";
			this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(233, 68);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 24);
			this.cmdCancel.TabIndex = 2;
			this.cmdCancel.Text = "Cancel";
			// 
			// TemplateSelect
			// 
			this.AcceptButton = this.cmdOK;
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(320, 104);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.label1,
            this.cmbTemplates,
            this.cmdOK,
            this.cmdCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TemplateSelect";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
