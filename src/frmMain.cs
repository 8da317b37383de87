using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Text.RegularExpressions;
using System.Threading;

namespace DocuPagePro
{

	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Read only by checkFiles, which splits each value on tabs and requires its first field to
		/// be non-empty.
		/// </summary>
		private PropertyDictionary dictProperties = new PropertyDictionary();

		# region Menu Item Definition
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuUtil;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuHelpContents;
		private System.Windows.Forms.MenuItem menuHelpSep1;
		private System.Windows.Forms.MenuItem menuHelpAbout;
		private System.Windows.Forms.MenuItem menuFileEdit;
		private System.Windows.Forms.MenuItem menuUtilClear;
		private System.Windows.Forms.MenuItem menuFileSep1;
		private System.Windows.Forms.MenuItem menuFileOpen;
		private System.Windows.Forms.MenuItem menuFileClose;
		private System.Windows.Forms.MenuItem menuFileSep2;
		private System.Windows.Forms.MenuItem menuFileExit;

		#endregion

		#region Control Definition
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel sbPanel;
		private System.Windows.Forms.Button cmdBMFirst;
		private System.Windows.Forms.Button cmdBMPrev;
		private System.Windows.Forms.Button cmdBMNext;
		private System.Windows.Forms.Button cmdBMLast;
		private System.Windows.Forms.Button cmdSend;
		private System.Windows.Forms.Button cmdProof;
		private System.Windows.Forms.Button cmdRemove;
		private System.Windows.Forms.Button cmdClear;
		private System.Windows.Forms.Button cmdFileLast;
		private System.Windows.Forms.Button cmdFileNext;
		private System.Windows.Forms.Button cmdFilePrevious;
		private System.Windows.Forms.Button cmdFileFirst;
		private System.Windows.Forms.CheckBox chkViewer;
		private System.Windows.Forms.ComboBox cmbZoom;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox grpImg;
		private System.Windows.Forms.Label label1; private System.Windows.Forms.Label label2; private System.Windows.Forms.Label lblLabelDirectory; private System.Windows.Forms.Label label4; private System.Windows.Forms.Label label5; 
		private System.Windows.Forms.Label label12; private System.Windows.Forms.Label label13; private System.Windows.Forms.Label lblDirectory;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.TextBox txtCurPage;
		private System.Windows.Forms.TextBox txtPages;
		private System.Windows.Forms.TextBox txtTemplateName;
		private AxAcroPDFLib.AxAcroPDF axPdf1;
		private AxSCRIBBLELib.AxImageViewer axImageViewer1;
		private System.Windows.Forms.Panel pnlProps;
		private System.Windows.Forms.CheckedListBox listFiles;
		#endregion

		/// <summary>
		/// 1-based page of the multi-page image now shown; ViewImage sets it to 1 on a successful
		/// load and the cmdBM handlers move it, each reloading the viewer at this page.
		/// </summary>
		private short curBitMapPage = 0;
		/// <summary>
		/// The one ODBC connection to the local .mdb, opened in frmMain_Load and closed only in
		/// menuFileExit_Click; every query in the form runs over it.
		/// </summary>
		private OdbcConnection con;
		/// <summary>
		/// Shared command bound to con and reused by most lookups; methods that must run a
		/// statement while another command or reader is in use build their own OdbcCommand on the
		/// same connection instead.
		/// </summary>
		private OdbcCommand cmd;
		/// <summary>
		/// Scratch text of the last SQL built for the shared command; many methods overwrite it,
		/// while ProofContentReport, SendContentReport and menuUtilClear declare a local of the
		/// same name instead.
		/// </summary>
		private string strSQL;
		/// <summary>
		/// HTML file written by ProofContentReport and then overwritten by SendContentReport, so
		/// after a send it holds the send listing, not the proof.
		/// </summary>
		private string strProofFile;
		/// <summary>
		/// Full path of the open template XML, set in menuFileOpen_Click; LoadMappedFields,
		/// LoadExpressionsToProcess, SendContentReport, GenerateDSX and GenerateCIM all reopen the
		/// template from it, so it must be set before any proof or send.
		/// </summary>
		private string strTemplateFile = "";
		/// <summary>
		/// Name of the script variable, such as "COL3", that holds the collection receiving the
		/// file; WalkHierarchyTree sets it on reaching the &lt;FileName&gt; node and GenerateDSX
		/// then writes "cd %COL3%".
		/// </summary>
		private string strFILELOADCOLLECTION = "";
		/// <summary>
		/// Suffix that keeps the generated script's jump labels unique, built from the file index,
		/// the tree level and the node counter.
		/// </summary>
		private string strCURCOLID = "";
		/// <summary>
		/// Base name of the per-file loader scripts; the file at list index 3 gets
		/// "DocuPagePro.dsx_3.dsx" in the batch folder.
		/// </summary>
		string strDSXFile = "DocuPagePro.dsx";
		string strDSXFilePath = "";
		/// <summary>
		/// Report name; sendViaDSX and sendViaCIM join it to the batch folder into
		/// strLogReportFilePath, which loadDSX deletes and rewrites on every run.
		/// </summary>
		string strLogReportFile = "DocuPagePro_LoadReport.htm";
		string strLogReportFilePath = "";
		/// <summary>
		/// Extension, dot included, of the file picked in LoadFiles, e.g. ".tif"; appended to
		/// titles when files are renamed for loading.
		/// </summary>
		string strFileListExtension = "";
		/// <summary>
		/// Collection that generated scripts fall back to when a hierarchy collection is missing
		/// and creation is off; read from the template in GenerateDSX.
		/// </summary>
		string strDEFAULTCOLLECTION = "";
		/// <summary>
		/// Running count of tree nodes visited by WalkHierarchyTree; reset once per GenerateDSX
		/// call and not per file, so the COL variable numbers keep rising across the batch's
		/// scripts.
		/// </summary>
		int iNodeCount = 0;
		/// <summary>
		/// List index of the file whose script or package is being built; getNodeTitle and
		/// WalkHierarchyTree read it, so GenerateDSX and GenerateCIM set it before calling them.
		/// </summary>
		int iListFilesIndex = 0;
		/// <summary>
		/// Index of the file whose values the property panel shows and SaveRecord writes; -1 until
		/// a file is first selected.
		/// </summary>
		int curFileIndex = -1;
		/// <summary>
		/// Folder that sendViaCIM copies packages into; it and the two upload flags below come from
		/// the template in InitializeTemplate, and cmdSend_Click picks the send path from the
		/// flags.
		/// </summary>
		private string strIntakeFolder;
		private bool isScriptedUpload;
		private bool isCIMUpload;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True while a template is being opened, so listFiles_SelectedIndexChanged ignores the
		/// selection changes caused by refilling the list.
		/// </summary>
		private bool bInitializing = false;

		/// <summary>
		/// Loader executable read from the template in GenerateDSX; loadDSX starts it once per
		/// script, so it stays empty until scripts have been generated.
		/// </summary>
		private string dsaxess_path = "";
		/// <summary>
		/// Folder searched for template XML files; the default is the application data folder,
		/// replaced by the constructor argument when that names an existing folder.
		/// </summary>
		private string strTemplatePath = DocuPagePro.appDataPath;
		/// <summary>
		/// Pause in milliseconds after each loader run in loadDSX; 0 means no pause.
		/// </summary>
		private int iDelay = 0;
		/// <summary>
		/// Set from the template in GenerateDSX and GenerateCIM; when true, ProcessLogFile deletes
		/// a source file once its log shows a logout.
		/// </summary>
		private bool bDeleteFiles = false;
		/// <summary>
		/// Set from the template; when true an editor's text is fully selected as it gains focus.
		/// </summary>
		private bool bSelectText = false;

		/// <summary>
		/// Builds the controls; the proof report goes to the application data folder, which is also
		/// where templates are looked for.
		/// </summary>
		public frmMain()
		{
			// Required designer support
			InitializeComponent();
			strProofFile = Path.Combine(DocuPagePro.appDataPath, "Proof.htm");

		}

		/// <summary>
		/// A blank or non-existent templatePath is ignored and the default template folder kept;
		/// e.g. "  " or a missing folder changes nothing.
		/// </summary>
		public frmMain(string templatePath)
		{
			// Required designer support
			InitializeComponent();
			if ((!templatePath.Trim().Equals("")) && Directory.Exists(templatePath.Trim()))
				strTemplatePath = templatePath;
			strProofFile = Path.Combine(DocuPagePro.appDataPath, "Proof.htm");

		}


		/// <summary>
		/// Releases the designer components before the base form disposes its controls; the ODBC
		/// connection is not among those components and is closed only in menuFileExit_Click.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuFileEdit = new System.Windows.Forms.MenuItem();
			this.menuFileSep1 = new System.Windows.Forms.MenuItem();
			this.menuFileOpen = new System.Windows.Forms.MenuItem();
			this.menuFileClose = new System.Windows.Forms.MenuItem();
			this.menuFileSep2 = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuUtil = new System.Windows.Forms.MenuItem();
			this.menuUtilClear = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpContents = new System.Windows.Forms.MenuItem();
			this.menuHelpSep1 = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.sbPanel = new System.Windows.Forms.StatusBarPanel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblDirectory = new System.Windows.Forms.Label();
			this.lblLabelDirectory = new System.Windows.Forms.Label();
			this.txtTemplateName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.listFiles = new System.Windows.Forms.CheckedListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.pnlProps = new System.Windows.Forms.Panel();
			this.cmdSend = new System.Windows.Forms.Button();
			this.cmdProof = new System.Windows.Forms.Button();
			this.cmdRemove = new System.Windows.Forms.Button();
			this.cmdClear = new System.Windows.Forms.Button();
			this.cmdFileLast = new System.Windows.Forms.Button();
			this.cmdFileNext = new System.Windows.Forms.Button();
			this.cmdFilePrevious = new System.Windows.Forms.Button();
			this.cmdFileFirst = new System.Windows.Forms.Button();
			this.chkViewer = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.grpImg = new System.Windows.Forms.GroupBox();
			this.axImageViewer1 = new AxSCRIBBLELib.AxImageViewer();
			this.label13 = new System.Windows.Forms.Label();
			this.txtCurPage = new System.Windows.Forms.TextBox();
			this.cmdBMLast = new System.Windows.Forms.Button();
			this.cmdBMNext = new System.Windows.Forms.Button();
			this.cmdBMPrev = new System.Windows.Forms.Button();
			this.cmdBMFirst = new System.Windows.Forms.Button();
			this.txtPages = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.cmbZoom = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.sbPanel)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.grpImg.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.axImageViewer1)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuUtil,
            this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFileEdit,
            this.menuFileSep1,
            this.menuFileOpen,
            this.menuFileClose,
            this.menuFileSep2,
            this.menuFileExit});
			this.menuFile.Text = "&Template";
			// 
			// menuFileEdit
			// 
			this.menuFileEdit.Index = 0;
			this.menuFileEdit.Text = "&Edit...";
			this.menuFileEdit.Click += new System.EventHandler(this.menuFileEdit_Click);
			// 
			// menuFileSep1
			// 
			this.menuFileSep1.Index = 1;
			this.menuFileSep1.Text = "-";
			// 
			// menuFileOpen
			// 
			this.menuFileOpen.Index = 2;
			this.menuFileOpen.Text = "&Open...";
			this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
			// 
			// menuFileClose
			// 
			this.menuFileClose.Index = 3;
			this.menuFileClose.Text = "&Close";
			this.menuFileClose.Click += new System.EventHandler(this.menuFileClose_Click);
			// 
			// menuFileSep2
			// 
			this.menuFileSep2.Index = 4;
			this.menuFileSep2.Text = "-";
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 5;
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuUtil
			// 
			this.menuUtil.Index = 1;
			this.menuUtil.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuUtilClear});
			this.menuUtil.Text = "&Utilities";
			this.menuUtil.Visible = false;
			// 
			// menuUtilClear
			// 
			this.menuUtilClear.Index = 0;
			this.menuUtilClear.Text = "&Clear Batch";
			this.menuUtilClear.Visible = false;
			this.menuUtilClear.Click += new System.EventHandler(this.menuUtilClear_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 2;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpContents,
            this.menuHelpSep1,
            this.menuHelpAbout});
			this.menuHelp.Text = "&Help";
			// 
			// menuHelpContents
			// 
			this.menuHelpContents.Index = 0;
			this.menuHelpContents.Text = "&Contents...";
			this.menuHelpContents.Click += new System.EventHandler(this.menuHelpContents_Click);
			// 
			// menuHelpSep1
			// 
			this.menuHelpSep1.Index = 1;
			this.menuHelpSep1.Text = "-";
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Index = 2;
			this.menuHelpAbout.Text = "&About...";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 667);
			this.statusBar1.MinimumSize = new System.Drawing.Size(896, 20);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sbPanel});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(896, 20);
			this.statusBar1.TabIndex = 0;
			// 
			// sbPanel
			// 
			this.sbPanel.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sbPanel.Name = "sbPanel";
			this.sbPanel.Width = 879;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lblDirectory,
            this.lblLabelDirectory,
            this.txtTemplateName,
            this.label1});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(344, 100);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "DocuPagePro Configuration";
			// 
			// lblDirectory
			// 
			this.lblDirectory.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblDirectory.Location = new System.Drawing.Point(8, 68);
			this.lblDirectory.Name = "lblDirectory";
			this.lblDirectory.Size = new System.Drawing.Size(328, 20);
			this.lblDirectory.TabIndex = 21;
			// 
			// lblLabelDirectory
			// 
			this.lblLabelDirectory.Location = new System.Drawing.Point(8, 52);
			this.lblLabelDirectory.Name = "lblLabelDirectory";
			this.lblLabelDirectory.Size = new System.Drawing.Size(156, 16);
			this.lblLabelDirectory.TabIndex = 20;
			this.lblLabelDirectory.Text = "Default Image Directory";
			// 
			// txtTemplateName
			// 
			this.txtTemplateName.Enabled = false;
			this.txtTemplateName.Location = new System.Drawing.Point(100, 24);
			this.txtTemplateName.Name = "txtTemplateName";
			this.txtTemplateName.Size = new System.Drawing.Size(236, 20);
			this.txtTemplateName.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(92, 20);
			this.label1.TabIndex = 18;
			this.label1.Text = "Template Name:";
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.listFiles,
            this.label2,
            this.pnlProps,
            this.cmdSend,
            this.cmdProof,
            this.cmdRemove,
            this.cmdClear,
            this.cmdFileLast,
            this.cmdFileNext,
            this.cmdFilePrevious,
            this.cmdFileFirst,
            this.chkViewer,
            this.label5});
			this.groupBox2.Location = new System.Drawing.Point(8, 116);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(344, 545);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			// 
			// listFiles
			// 
			this.listFiles.Location = new System.Drawing.Point(12, 34);
			this.listFiles.Name = "listFiles";
			this.listFiles.Size = new System.Drawing.Size(324, 124);
			this.listFiles.TabIndex = 53;
			this.listFiles.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listFiles_ItemCheck);
			this.listFiles.SelectedIndexChanged += new System.EventHandler(this.listFiles_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(9, 171);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(140, 20);
			this.label2.TabIndex = 52;
			this.label2.Text = "Properties:";
			// 
			// pnlProps
			// 
			this.pnlProps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.pnlProps.AutoScroll = true;
			this.pnlProps.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlProps.Location = new System.Drawing.Point(12, 194);
			this.pnlProps.Name = "pnlProps";
			this.pnlProps.Size = new System.Drawing.Size(324, 254);
			this.pnlProps.TabIndex = 101;
			// 
			// cmdSend
			// 
			this.cmdSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdSend.Image = ((System.Drawing.Image)(resources.GetObject("cmdSend.Image")));
			this.cmdSend.Location = new System.Drawing.Point(240, 495);
			this.cmdSend.Name = "cmdSend";
			this.cmdSend.Size = new System.Drawing.Size(64, 40);
			this.cmdSend.TabIndex = 46;
			this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
			// 
			// cmdProof
			// 
			this.cmdProof.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdProof.Image = ((System.Drawing.Image)(resources.GetObject("cmdProof.Image")));
			this.cmdProof.Location = new System.Drawing.Point(175, 495);
			this.cmdProof.Name = "cmdProof";
			this.cmdProof.Size = new System.Drawing.Size(64, 40);
			this.cmdProof.TabIndex = 45;
			this.cmdProof.Click += new System.EventHandler(this.cmdProof_Click);
			// 
			// cmdRemove
			// 
			this.cmdRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdRemove.Image = ((System.Drawing.Image)(resources.GetObject("cmdRemove.Image")));
			this.cmdRemove.Location = new System.Drawing.Point(109, 495);
			this.cmdRemove.Name = "cmdRemove";
			this.cmdRemove.Size = new System.Drawing.Size(64, 40);
			this.cmdRemove.TabIndex = 44;
			this.cmdRemove.Click += new System.EventHandler(this.cmdRemove_Click);
			// 
			// cmdClear
			// 
			this.cmdClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdClear.Image = ((System.Drawing.Image)(resources.GetObject("cmdClear.Image")));
			this.cmdClear.Location = new System.Drawing.Point(44, 495);
			this.cmdClear.Name = "cmdClear";
			this.cmdClear.Size = new System.Drawing.Size(64, 40);
			this.cmdClear.TabIndex = 43;
			this.cmdClear.Click += new System.EventHandler(this.cmdClear_Click);
			// 
			// cmdFileLast
			// 
			this.cmdFileLast.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdFileLast.Image = ((System.Drawing.Image)(resources.GetObject("cmdFileLast.Image")));
			this.cmdFileLast.Location = new System.Drawing.Point(240, 454);
			this.cmdFileLast.Name = "cmdFileLast";
			this.cmdFileLast.Size = new System.Drawing.Size(64, 40);
			this.cmdFileLast.TabIndex = 42;
			this.cmdFileLast.Click += new System.EventHandler(this.cmdFileLast_Click);
			// 
			// cmdFileNext
			// 
			this.cmdFileNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdFileNext.Image = ((System.Drawing.Image)(resources.GetObject("cmdFileNext.Image")));
			this.cmdFileNext.Location = new System.Drawing.Point(175, 454);
			this.cmdFileNext.Name = "cmdFileNext";
			this.cmdFileNext.Size = new System.Drawing.Size(64, 40);
			this.cmdFileNext.TabIndex = 41;
			this.cmdFileNext.Click += new System.EventHandler(this.cmdFileNext_Click);
			// 
			// cmdFilePrevious
			// 
			this.cmdFilePrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdFilePrevious.Image = ((System.Drawing.Image)(resources.GetObject("cmdFilePrevious.Image")));
			this.cmdFilePrevious.Location = new System.Drawing.Point(109, 454);
			this.cmdFilePrevious.Name = "cmdFilePrevious";
			this.cmdFilePrevious.Size = new System.Drawing.Size(64, 40);
			this.cmdFilePrevious.TabIndex = 40;
			this.cmdFilePrevious.Click += new System.EventHandler(this.cmdFilePrevious_Click);
			// 
			// cmdFileFirst
			// 
			this.cmdFileFirst.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmdFileFirst.Image = ((System.Drawing.Image)(resources.GetObject("cmdFileFirst.Image")));
			this.cmdFileFirst.Location = new System.Drawing.Point(44, 454);
			this.cmdFileFirst.Name = "cmdFileFirst";
			this.cmdFileFirst.Size = new System.Drawing.Size(64, 40);
			this.cmdFileFirst.TabIndex = 39;
			this.cmdFileFirst.Click += new System.EventHandler(this.cmdFileFirst_Click);
			// 
			// chkViewer
			// 
			this.chkViewer.Checked = true;
			this.chkViewer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkViewer.Location = new System.Drawing.Point(192, 16);
			this.chkViewer.Name = "chkViewer";
			this.chkViewer.Size = new System.Drawing.Size(144, 16);
			this.chkViewer.TabIndex = 29;
			this.chkViewer.Text = "View Files in Viewer?";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 16);
			this.label5.TabIndex = 28;
			this.label5.Text = "Filenames";
			// 
			// grpImg
			// 
			this.grpImg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grpImg.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.axImageViewer1,
            this.label13,
            this.txtCurPage,
            this.cmdBMLast,
            this.cmdBMNext,
            this.cmdBMPrev,
            this.cmdBMFirst,
            this.txtPages,
            this.label12,
            this.cmbZoom,
            this.label4});
			this.grpImg.Location = new System.Drawing.Point(360, 8);
			this.grpImg.Name = "grpImg";
			this.grpImg.Size = new System.Drawing.Size(530, 653);
			this.grpImg.TabIndex = 4;
			this.grpImg.TabStop = false;
			// 
			// axImageViewer1
			// 
			this.axImageViewer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.axImageViewer1.Enabled = true;
			this.axImageViewer1.Location = new System.Drawing.Point(6, 47);
			this.axImageViewer1.Name = "axImageViewer1";
			this.axImageViewer1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axImageViewer1.OcxState")));
			this.axImageViewer1.Size = new System.Drawing.Size(518, 600);
			this.axImageViewer1.TabIndex = 100;
			this.axImageViewer1.TabStop = false;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(276, 24);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(16, 16);
			this.label13.TabIndex = 17;
			this.label13.Text = "of";
			// 
			// txtCurPage
			// 
			this.txtCurPage.Enabled = false;
			this.txtCurPage.Location = new System.Drawing.Point(240, 20);
			this.txtCurPage.Name = "txtCurPage";
			this.txtCurPage.Size = new System.Drawing.Size(28, 20);
			this.txtCurPage.TabIndex = 3;
			// 
			// cmdBMLast
			// 
			this.cmdBMLast.Image = ((System.Drawing.Image)(resources.GetObject("cmdBMLast.Image")));
			this.cmdBMLast.Location = new System.Drawing.Point(472, 20);
			this.cmdBMLast.Name = "cmdBMLast";
			this.cmdBMLast.Size = new System.Drawing.Size(36, 24);
			this.cmdBMLast.TabIndex = 20;
			this.cmdBMLast.Click += new System.EventHandler(this.cmdBMLast_Click);
			// 
			// cmdBMNext
			// 
			this.cmdBMNext.Image = ((System.Drawing.Image)(resources.GetObject("cmdBMNext.Image")));
			this.cmdBMNext.Location = new System.Drawing.Point(436, 20);
			this.cmdBMNext.Name = "cmdBMNext";
			this.cmdBMNext.Size = new System.Drawing.Size(36, 24);
			this.cmdBMNext.TabIndex = 19;
			this.cmdBMNext.Click += new System.EventHandler(this.cmdBMNext_Click);
			// 
			// cmdBMPrev
			// 
			this.cmdBMPrev.Image = ((System.Drawing.Image)(resources.GetObject("cmdBMPrev.Image")));
			this.cmdBMPrev.Location = new System.Drawing.Point(400, 20);
			this.cmdBMPrev.Name = "cmdBMPrev";
			this.cmdBMPrev.Size = new System.Drawing.Size(36, 24);
			this.cmdBMPrev.TabIndex = 18;
			this.cmdBMPrev.Click += new System.EventHandler(this.cmdBMPrev_Click);
			// 
			// cmdBMFirst
			// 
			this.cmdBMFirst.Image = ((System.Drawing.Image)(resources.GetObject("cmdBMFirst.Image")));
			this.cmdBMFirst.Location = new System.Drawing.Point(364, 20);
			this.cmdBMFirst.Name = "cmdBMFirst";
			this.cmdBMFirst.Size = new System.Drawing.Size(36, 24);
			this.cmdBMFirst.TabIndex = 17;
			this.cmdBMFirst.Click += new System.EventHandler(this.cmdBMFirst_Click);
			// 
			// txtPages
			// 
			this.txtPages.Enabled = false;
			this.txtPages.Location = new System.Drawing.Point(296, 20);
			this.txtPages.Name = "txtPages";
			this.txtPages.Size = new System.Drawing.Size(28, 20);
			this.txtPages.TabIndex = 16;
			this.txtPages.TabStop = false;
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(204, 24);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(32, 16);
			this.label12.TabIndex = 7;
			this.label12.Text = "Page";
			// 
			// cmbZoom
			// 
			this.cmbZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbZoom.Items.AddRange(new object[] {
            "20%",
            "25%",
            "35%",
            "50%",
            "75%",
            "100%",
            "125%",
            "150%",
            "200%",
            "Best Fit",
            "Fit to Window"});
			this.cmbZoom.Location = new System.Drawing.Point(92, 20);
			this.cmbZoom.Name = "cmbZoom";
			this.cmbZoom.Size = new System.Drawing.Size(92, 21);
			this.cmbZoom.TabIndex = 2;
			this.cmbZoom.SelectedIndexChanged += new System.EventHandler(this.cmbZoom_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 16);
			this.label4.TabIndex = 5;
			this.label4.Text = "View Size";
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(896, 687);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.grpImg);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(912, 725);
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DocuPagePro";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			((System.ComponentModel.ISupportInitialize)(this.sbPanel)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.grpImg.ResumeLayout(false);
			this.grpImg.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.axImageViewer1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Utility Routines
		//******************************************************************
		//
		// Opens the metadata template creation form on the selected template
		//
		//******************************************************************
		private void menuFileEdit_Click(object sender, System.EventArgs e)
		{
			// The dialog lists the templates in strTemplatePath; an empty pTemplate afterwards
			// ends the handler without opening the editor.
			TemplateSelect ts = new TemplateSelect();
			ts.pTemplatePath = strTemplatePath;
			ts.LoadTemplates();
			ts.pTitle = "Select Template to Edit";
			ts.ShowDialog();
			string templateName = ts.pTemplate;
			ts.Dispose();
			if (templateName.Equals(""))
				return;

			// Template names come back without extension, so "Invoices" opens Invoices.xml in the
			// template folder.
			templateName = Path.Combine(strTemplatePath,templateName + @".xml");
			
			// The editor works on the template file itself; nothing here reloads an open template,
			// so changes take effect when it is next opened.
			frmTemplate frm = new frmTemplate(templateName);
			frm.ShowDialog();
			frm.Dispose();
		}


		//******************************************************************
		//
		// Displays the About window info box
		//
		//******************************************************************
		private void menuHelpAbout_Click(object sender, System.EventArgs e)
		{
			// Shown modally; the form is not disposed here.
			About frm = new About();
			frm.ShowDialog();
		}
		//******************************************************************
		//
		// Event handler for the form load event
		//
		//******************************************************************
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// Without the database none of the form's features can work, so its absence ends the
			// application before any control is used.
			string dbPath = Path.Combine(DocuPagePro.appDataPath, @"DocuPagePro.mdb");
			if (!System.IO.File.Exists(dbPath))
			{
				System.Windows.Forms.MessageBox.Show("Internal database does not exist: " + dbPath, "Configuration Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				System.Windows.Forms.Application.Exit();
				return;
			}

			// Index 9 is "Best Fit" in the zoom list, so setImageZoom starts in fit mode.
			cmbZoom.SelectedIndex = 9;

			listFiles.Focus();


			// The Dbq part of the ODBC connection string names the database file.
			string str = @"Driver={Microsoft Access Driver (*.mdb)};Dbq=" + dbPath;
			
			con = new OdbcConnection(str);
			cmd = new OdbcCommand();
			cmd.Connection = con;
			// The connection stays open for the form's life; each query reuses it rather than
			// reconnecting.
			con.Open();

		}//** end FormLoad

		//******************************************************************
		//
		// Event handler for the Help/Contents menu event
		//
		//******************************************************************
		private void menuHelpContents_Click(object sender, System.EventArgs e)
		{
			// The help document is looked for beside the executable.
			execDocument(Path.Combine(System.Windows.Forms.Application.StartupPath, @"DocuPagePro.pdf"));
		}
		//******************************************************************
		//
		// Executes external documents
		//
		//******************************************************************
		private void execDocument(string file)
		{
			// A missing file is reported in a Status dialog instead of being opened.
			if (!System.IO.File.Exists(file))
			{
				Status st = new Status(file + " does not exist");
				st.ShowDialog();
				st.Dispose();
				return;
			}
		
			Process process1 = new Process();
			// With a document as FileName, Process.Start opens it in the program the shell
			// associates with its type.
			process1.StartInfo.FileName = file;
			// Mono shell-executes programs only, so elsewhere than Windows the desktop's opener
			// opens the file.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				process1.StartInfo.FileName = "xdg-open";
				process1.StartInfo.Arguments = "\"" + file + "\"";
			}
			process1.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
		
			// A start failure is shown to the user rather than thrown.
			try 
			{
				process1.Start();
			}
			catch(Exception cmdException) 
			{
				Status st = new Status(cmdException.Message);
				st.ShowDialog();
				st.Dispose();
			}		
		}
		//******************************************************************
		//
		// Event handler for the listFiles onSelect event
		//
		//******************************************************************
		private void listFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Opening a template refills and selects the list in code; this guard keeps those
			// changes from saving or viewing anything.
			if (bInitializing) return;
			// Reselecting the current item does nothing, so clicks inside the list do not reload
			// the file.
			if ((listFiles.SelectedIndex != -1) && (listFiles.SelectedIndex != curFileIndex))
			{
				// Saving first writes the panel back to the file still in curFileIndex; updating
				// the index afterwards makes setProperties, reached through ViewImage, read the
				// new file.
				if (curFileIndex != -1)
				{
					SaveRecord();
				}
				curFileIndex = listFiles.SelectedIndex;
				ViewImage();
				System.Windows.Forms.Application.DoEvents();
				// Controls[1] is the first editor, as Controls[0] is its label; DoEvents lets the
				// viewer finish before focus moves.
				pnlProps.Controls[1].Focus();
			}
		}
		//******************************************************************
		//
		// Retrieves the selected file for viewing
		//
		//******************************************************************
		private void ViewImage()
		{
			// Shows the selected file when the viewer box is checked and then fills the property
			// panel for it; any failure is shown in a message box and a half-built PDF control is
			// removed.
			string selFileName = null;
			string selFileExt = null;
			try
			{
				if (listFiles.SelectedIndex != -1)
				{
					if (chkViewer.Checked)
					{
						this.Cursor = Cursors.WaitCursor;
						selFileName = this.lblDirectory.Text + @"\" + listFiles.Items[listFiles.SelectedIndex].ToString();
						// The extension is taken from the last dot and lowercased, so "scan.PDF"
						// gives ".pdf" and goes to the PDF control whatever its case.
						selFileExt = (selFileName.Substring(selFileName.LastIndexOf(@"."))).ToString().ToLower();
						Console.WriteLine("opening file: " + selFileName);

						if (selFileExt.Equals(".pdf"))
						{
							// A PDF control is rebuilt for every PDF shown: any existing one is
							// removed from the form and disposed, and a fresh one is laid over
							// grpImg, which is hidden while it shows.
							if (axPdf1 == null)
							{
								axPdf1 = new AxAcroPDFLib.AxAcroPDF();
							}
							else
							{
								this.Controls.Remove(axPdf1);
								axPdf1.Dispose();
								axPdf1 = null;

								axPdf1 = new AxAcroPDFLib.AxAcroPDF();
							}
							axPdf1.Top = grpImg.Top;
							axPdf1.Left = grpImg.Left;
							axPdf1.Width = grpImg.Width;
							axPdf1.Height = grpImg.Height;
							this.Controls.Add(axPdf1);
							grpImg.Visible = false;
							// Setting src is what loads the PDF into the control.
							axPdf1.src = selFileName;
							System.Windows.Forms.Application.DoEvents();
						}
						else
						{
							// For any other file the PDF control, if present, is dropped so the
							// image group shows again.
							if (axPdf1 != null)
							{
								this.Controls.Remove(axPdf1);
								axPdf1.Dispose();
								axPdf1 = null;
							}

							grpImg.Text = selFileName;
							// The viewer's file is cleared and the zoom set before loading, and
							// the zoom is set again after a successful load.
							axImageViewer1.FileName = "";
							grpImg.Visible = true;
							setImageZoom();
							int iReturn =  axImageViewer1.LoadMultiPage(selFileName,1);
							// The load counts as successful only when LoadMultiPage returns 1; the
							// page count then fills txtPages, which the page buttons parse.
							if (iReturn == 1)
							{
								Console.WriteLine(iReturn.ToString());
								curBitMapPage = 1;
								txtPages.Text = axImageViewer1.GetTotalPage().ToString();
								txtCurPage.Text = curBitMapPage.ToString();
								setImageZoom();
							}
							else
							{
								Status st = new Status(selFileName + " is an invalid file format.");
								st.ShowDialog();
								st.Dispose();
							}
						}
						this.Cursor = Cursors.Default;
					}
					// Property values load even when the viewer box is unchecked.
					setProperties();
					System.Windows.Forms.Application.DoEvents();
				}
			}
			catch(Exception ex)
			{
				// Failures of either viewer end here, so the list and panel stay usable.
				System.Windows.Forms.MessageBox.Show(this, ex.Message);
				if (axPdf1 != null)
				{
					this.Controls.Remove(axPdf1);
					axPdf1.Dispose();
					axPdf1 = null;
				}
			}
		}//** end ViewImage
		//******************************************************************
		//
		// Event handler for the cmdFileFirst onclick event
		//
		//******************************************************************
		private void cmdFileFirst_Click(object sender, System.EventArgs e)
		{
			// Setting the index raises listFiles_SelectedIndexChanged, which saves the current
			// file and shows the new one.
			if (listFiles.Items.Count == 0) return;
			this.listFiles.SelectedIndex = 0;
		}//** end cmdFileFirst_Click
		//******************************************************************
		//
		// Event handler for the cmdFilePrevious onclick event
		//
		//******************************************************************
		private void cmdFilePrevious_Click(object sender, System.EventArgs e)
		{
			if (listFiles.Items.Count == 0) return;
			// Steps back one item; from index 1 or below it lands on 0, e.g. 5 goes to 4 and 1
			// goes to 0.
			if (listFiles.SelectedIndex > 1)
				listFiles.SelectedIndex = listFiles.SelectedIndex - 1;
			else
				listFiles.SelectedIndex = 0;
		}//** end cmdFilePrevious_Click
		//******************************************************************
		//
		// Event handler for the cmdFileNext onclick event
		//
		//******************************************************************
		private void cmdFileNext_Click(object sender, System.EventArgs e)
		{
			FileNext();
		}
		/// <summary>
		/// Moves one item forward and stays on the last item at the end; shared by the Next button
		/// and Ctrl+N in an editor.
		/// </summary>
		private void FileNext()
		{
			if (listFiles.Items.Count == 0) return;
			if (listFiles.SelectedIndex < listFiles.Items.Count - 1)
				listFiles.SelectedIndex = listFiles.SelectedIndex + 1;
			else
				listFiles.SelectedIndex = listFiles.Items.Count - 1;

		}//** end cmdFileNext_Click
		//******************************************************************
		//
		// Event handler for the cmdFileLast onclick event
		//
		//******************************************************************
		private void cmdFileLast_Click(object sender, System.EventArgs e)
		{
			// Jumps to the last item; the selection handler saves the file being left.
			if (listFiles.Items.Count == 0) return;
			listFiles.SelectedIndex = listFiles.Items.Count - 1;
		}//** end cmdFileLast_Click
		//******************************************************************
		//
		// Event handler for the cmdRemove onclick event
		//
		//******************************************************************
		private void cmdRemove_Click(object sender, System.EventArgs e)
		{
			// Needs a selected file; after confirmation the current file's editors are blanked and
			// saved, and then ResetFileMetaData rebuilds empty value rows for every file in the
			// batch.
			if (listFiles.SelectedIndex == -1) return;
			DialogResult msgRslt = System.Windows.Forms.MessageBox.Show(this, "Clear out all property values?", "Reset data", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
			if (msgRslt == DialogResult.Yes)
			{
				// Controls come in label/editor pairs, so i steps by 2 and i+1 is the editor.
				for (int i=0;i < pnlProps.Controls.Count; i+= 2)
				{
					pnlProps.Controls[i+1].Text = "";
				}
				SaveRecord();
				ResetFileMetaData();
			}
		}//** end cmdRemove_Click
		//******************************************************************
		//
		// Placeholder for the expiration date
		//
		//******************************************************************
		private string getExpirationDate()
		{
			// Always returns an empty string.
			return "";
		}
		//******************************************************************
		//
		// Set Properties
		//
		//******************************************************************
		private void setProperties()
		{
			// Clears every editor, then fills each from the value stored under its label for
			// curFileIndex; with nothing selected the panel is left as it is.
			if (listFiles.SelectedIndex == -1) return;
			for (int i=1;i < pnlProps.Controls.Count; i+= 2)
			{
				pnlProps.Controls[i].Text = "";
			}
			for (int i=0;i < pnlProps.Controls.Count; i+= 2)
			{
				// The label's text is the property label SaveRecord stored the value under.
				pnlProps.Controls[i+1].Text = GetPropertyValueFromDB(pnlProps.Controls[i].Text.ToString(), curFileIndex);
			}
			pnlProps.Controls[1].Focus();
		}//** end setProperties
		//******************************************************************
		//
		// Get property value from database
		//
		//******************************************************************
		private string GetMappedPropertyValueFromDB(string fld, int fIndex)
		{
			// Looks up a load row by internal property name, e.g. "title", for the file at fIndex,
			// and returns the typed value or, when that is empty, the expanded expression.
			string rslt = "";
			int txtDocId = -1;
			
			// GetDocIdFromDB with false gives -1 while no list item is selected, and this then
			// returns an empty string.
			txtDocId = GetDocIdFromDB(fIndex, false);
			if (txtDocId < 0)
			{
				return rslt;
			}

			strSQL = "SELECT [Mapped Properties to Load].Property_Value " 
				+ "FROM [Mapped Properties to Load] "
				+ "WHERE ((([Mapped Properties to Load].DocId)="
				+ txtDocId.ToString() + ") AND ((" 
				+ "[Mapped Properties to Load].Docushare_Property)='"
				+ fSQL(fld.ToString()) + "'));";
			
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				// ExecuteScalar returns null when no row matches and the ToString that follows
				// throws, so a missing row ends as an empty string.
				rslt = cmd.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				rslt = "";
			}	

			// Expression properties carry their value in ExpressionExpanded, so an empty typed
			// value falls back to it.
			if (rslt.Equals(""))
			{
				strSQL = "SELECT [Mapped Properties to Load].ExpressionExpanded " 
					+ "FROM [Mapped Properties to Load] "
					+ "WHERE ((([Mapped Properties to Load].DocId)="
					+ txtDocId.ToString() + ") AND ((" 
					+ "[Mapped Properties to Load].Docushare_Property)='"
					+ fSQL(fld.ToString()) + "'));";
			
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = strSQL;
				try
				{
					rslt = cmd.ExecuteScalar().ToString();
				}
				catch(Exception ex)
				{
					rslt = "";

					System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during GetMappedPropertyValueFromDB", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		
				}	
			}
			
			return rslt;
		}//** end GetMappedPropertyValueFromDB

		/// <summary>
		/// Reads the value typed for one property label of the file at fIndex from [File Property
		/// Data]; a missing row or null value gives an empty string.
		/// </summary>
		private string GetPropertyValueFromDB(string fld, int fIndex)
		{
			string rslt = "";
			int txtDocId = -1;
			
			txtDocId = GetDocIdFromDB(fIndex, false);
			if (txtDocId < 0)
			{
				return rslt;
			}

			strSQL = @"select [Property_Value] from [File Property Data] where ";
			strSQL += "DocId=" + txtDocId.ToString() + " and ";
			// fSQL doubles single quotes, so a label such as "Cust's ref" stays inside the SQL
			// string literal.
			strSQL += "[Property_Label]='" + fSQL(fld.ToString()) + @"';";

			Console.WriteLine(strSQL);

			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				rslt = cmd.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				rslt = "";
			}	

			return rslt;
		}//** end GetPropertyValueFromDB
		//******************************************************************
		//
		// Get check status from database
		//
		//******************************************************************
		private string GetBatchFileCheckStatusFromDB(int fIndex)
		{
			// Returns the stored isChecked value of the file at fIndex as text, or "-1" when the
			// file has no row or the query fails.
			string rslt = "-1";
			int txtDocId = -1;

			// true lets the lookup run with no list selection, as when loadFileList restores check
			// marks while filling the list.
			txtDocId = GetDocIdFromDB(fIndex, true);
			if (txtDocId < 0)
			{
				return rslt;
			}

			strSQL = "SELECT [Batch Data].isChecked " 
				+ "FROM [Batch Data] "
				+ "WHERE ((([Batch Data].DocId)="
				+ txtDocId.ToString() + "));";
			
			Console.WriteLine(strSQL);

			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				rslt = cmd.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				rslt = "-1";
			}	

			return rslt;
		}//** end GetBatchFileCheckStatusFromDB

		//******************************************************************
		//
		// Get filename to be loaded from database
		//
		//******************************************************************
		private string GetFileNameToLoadFromDB(int fIndex)
		{
			// Returns the name, relative to the batch folder, under which the file should be
			// loaded: the listed name when there is no expanded "filename" expression, otherwise a
			// copy made in the folder's "temp" subfolder under the expanded name.
			string rslt = "";
			int txtDocId = -1;

			txtDocId = GetDocIdFromDB(fIndex, false);

			if (txtDocId < 0)
			{
				return rslt;
			}

			strSQL = "SELECT [Mapped Properties to Load].ExpressionExpanded "
				+ "FROM [Mapped Properties to Load] "
				+ "WHERE ((([Mapped Properties to Load].DocId)="
				+ txtDocId.ToString() + ") AND ((" 
				+ "[Mapped Properties to Load].Docushare_Property)='filename'));";
			
			Console.WriteLine(strSQL);


			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				rslt = cmd.ExecuteScalar().ToString();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				rslt = "";
			}	

			// With no expanded name the file loads under its own name.
			if (rslt.Length==0)
			{
				return listFiles.Items[fIndex].ToString();
			}

			string bPath = lblDirectory.Text.ToString();
			string bPath2 = Path.Combine(bPath, "temp");
			string bPath3 = Path.Combine(bPath, listFiles.Items[fIndex].ToString());

			if (!Directory.Exists(bPath2))
			{
				Directory.CreateDirectory(bPath2);
			}
			// Example: list item "a.tif" with expanded name "INV42.tif" copies folder\a.tif to
			// folder\temp\INV42.tif and returns "temp\INV42.tif"; if a.tif is not found,
			// "INV42.tif" is returned without a copy.
			if (File.Exists(bPath3))
			{
				try
				{
					rslt = Path.Combine("temp", rslt);
					File.Copy(bPath3, Path.Combine(bPath, rslt), true);
					
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during GetFileNameToLoadFromDB", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					// If the copy fails the listed name is used instead.
					rslt = listFiles.Items[fIndex].ToString();
				}
			}

			return rslt;
		}//** end GetFileNameToLoadFromDB

		//******************************************************************
		//
		// Event handler for the cmdClear onclick event
		//
		//******************************************************************
		private void cmdClear_Click(object sender, System.EventArgs e)
		{
			// Blanks the current file's editors and saves; unlike cmdRemove it leaves the other
			// files' values alone.
			if (listFiles.SelectedIndex == -1) return;
			for (int i=0;i < pnlProps.Controls.Count; i+= 2)
			{
				pnlProps.Controls[i+1].Text = "";
			}
			SaveRecord();
		}//** end cmdClear_Click
		//******************************************************************
		//
		// Event handler for the cmdProof onclick event
		//
		//******************************************************************
		private void cmdProof_Click(object sender, System.EventArgs e)
		{
			// Runs the full proof with its report or message shown to the user.
			if (listFiles.Items.Count == 0) return;
			this.Cursor = Cursors.WaitCursor;
			ProofContentReport(true);
			this.Cursor = Cursors.Default;


		}//** end cmdProof_Click

		//******************************************************************
		//
		// Expands the expressions of the whole batch
		//
		//******************************************************************
		private void ExpandDataSet()
		{
			// Rebuilds the load table from the template and the typed values, then expands one
			// expression row per UpdateExpressions call until it reports none left, so the loop
			// runs once per expression row plus once more; List-typed rows then get their typed
			// values back.
			bool rslt = true;
			LoadExpressionsToProcess();
			while(rslt)
				rslt = UpdateExpressions();
			ResetListDataTypeItems();
		}//** end ExpandDataSet

		/// <summary>
		/// Walks the keys and values of dictProperties in step and names every key whose value's
		/// first tab-separated field is empty; an empty result means no problems.
		/// </summary>
		private string checkFiles()
		{
			ICollection key = dictProperties.Keys;
			ICollection val = dictProperties.Values;
			string[] s;
			string msg = "";

			IEnumerator k = key.GetEnumerator();
			IEnumerator v = val.GetEnumerator();
			while (k.MoveNext())
			{
				v.MoveNext();
				s = v.Current.ToString().Split(new Char [] {'\t'});
				if (s[0].Equals(""))
					msg += k.Current.ToString() + " must have a Title\r\n";
				Console.WriteLine(k.Current.ToString() + "=" + v.Current.ToString());
			}
			return msg;
		}

		//******************************************************************
		//
		// Uses an external DSX file to load files into Docushare.
		//
		//******************************************************************
		private void sendViaDSX()
		{
			// Sends through loader scripts: a silent proof, one script per checked file, a
			// confirmation, a run of all scripts, then either a success message or the load
			// report; the batch folder's temp subfolder is removed at the end either way.
			if (listFiles.Items.Count == 0) return;

			if (!SendContentReport())
			{
				System.Windows.Forms.MessageBox.Show(this, "Data errors encountered during proof. Please fix data issues!\nRun Proof command. Send cancelled.", "Send Status", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return;
			}

			int recCount = GenerateDSX();
			// Zero means no file in the list was checked.
			if (recCount == 0)
			{
				System.Windows.Forms.MessageBox.Show(this, "No files generated for loading", "DocuPagePro");
				CleanUpTempDir();
				return;
			}

			// The load report is written into the batch folder next to the scripts.
			strLogReportFilePath = lblDirectory.Text + @"\" + strLogReportFile;
			DialogResult rslt = System.Windows.Forms.MessageBox.Show(this, "Load files to Docushare?", "Load", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (rslt == DialogResult.Yes)
			{
				try
				{
					bool bMsg = loadDSX();
					this.Refresh();
					// loadDSX returns true only when every script's log showed a logout and its
					// last result line was not a failure.
					if (bMsg)
					{
						statusBar1.Panels[0].Text = "Loading completed without errors.";
						Status st = new Status("Loading completed without errors.");
						st.ShowDialog();
						st.Dispose();
					}
					else
					{
						// Open report for viewing
						HTMLBrowser browser = new HTMLBrowser(strLogReportFilePath);
						browser.ShowDialog();
						browser.Dispose();
						browser = null;
					}
					// temp holds the renamed copies made by GetFileNameToLoadFromDB and
					// GenerateDSX, no longer needed once loading has run.
					if (Directory.Exists(lblDirectory.Text.ToString() + @"\temp"))
					{
						Directory.Delete(lblDirectory.Text.ToString() + @"\temp", true);
					}
				}
				catch (Exception cmdException) 
				{
					Status st = new Status(cmdException.Message);
					st.ShowDialog();
					st.Dispose();
				}
			}

			CleanUpTempDir();
		}//** end sendViaDSX()

		//******************************************************************
		//
		// Sends the generated intake packages to the Content Intake folder.
		//
		//******************************************************************
		private void sendViaCIM()
		{
			// Sends through intake packages: a silent proof, zip packages built by GenerateCIM, a
			// confirmation, then a copy of each package into the intake folder; the local package
			// folder is removed afterwards whatever happened.
			if (listFiles.Items.Count == 0) return;

			if (!SendContentReport())
			{
				System.Windows.Forms.MessageBox.Show(this, "Data errors encountered during proof. Please fix data issues!\nRun Proof command. Send cancelled.", "Send Status", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return;
			}

			List<string> packages = GenerateCIM();
			// With no packages there is nothing to copy.
			if (packages == null || packages.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show(this, "No files generated for loading", "DocuPagePro");
			}
			else
			{
				strLogReportFilePath = lblDirectory.Text + @"\" + strLogReportFile;
				DialogResult rslt = System.Windows.Forms.MessageBox.Show(this, "Load files to Docushare?", "Load", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (rslt == DialogResult.Yes)
				{
					try
					{
						foreach (string package in packages)
						{
							// Copy under a temporary name first so the intake service only sees complete packages
							string tmpFile = Path.Combine(strIntakeFolder, Path.GetFileNameWithoutExtension(package) + ".tmp");
							// An existing .tmp or .zip of the same name in the intake folder is
							// deleted first, since File.Copy and File.Move without overwrite throw
							// on an existing target.
							string zipFile = Path.ChangeExtension(tmpFile, "zip");
							if (File.Exists(tmpFile))
							{
								File.Delete(tmpFile);
							}
							File.Copy(package, tmpFile);
							if (File.Exists(zipFile))
							{
								File.Delete(zipFile);
							}
							File.Move(tmpFile, zipFile);
						}
						statusBar1.Panels[0].Text = "Files sent to Content Intake folder \"" + strIntakeFolder + "\"";
						Status st = new Status("Files sent to Content Intake folder\n" + strIntakeFolder);
						st.ShowDialog();
						st.Dispose();
					}
					catch (Exception cmdException)
					{
						Status st = new Status(cmdException.Message);
						st.ShowDialog();
						st.Dispose();
					}
					finally
					{
						// Remove the local folder holding the packages
						try
						{
							// The packages sit in the parent of GenerateCIM's working folder, so
							// this deletes that whole folder, working folders included; errors
							// here are ignored.
							if (Directory.Exists(Path.GetDirectoryName(packages[0])))
							{
								Directory.Delete(Path.GetDirectoryName(packages[0]), true);
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}

			CleanUpTempDir();
		}//** end sendViaCIM()


		//******************************************************************
		//
		// Remove temp directory created for loading.
		//
		//******************************************************************
		private void CleanUpTempDir()
		{
			// Deletes the batch folder's temp subfolder with its contents; an error is shown to
			// the user, not thrown.
			string strTempDir = lblDirectory.Text.ToString() + @"\temp";
			try
			{
				//Delete the temp directory
				if (Directory.Exists(strTempDir))
					Directory.Delete(strTempDir, true);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(this, ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}
		//** end CleanUpTempDir()

		//******************************************************************
		//
		// Sets the current image size
		//
		//******************************************************************
		private void setImageZoom()
		{
			// Maps the zoom choice to the viewer: "Best Fit" sets View 10, "Fit to Window" View 9,
			// and a percentage sets View 8 with ViewSize from its number.
			string strMode = "";
			double imgSize = 0; 
			if (cmbZoom.SelectedIndex != -1)
				strMode = cmbZoom.Items[cmbZoom.SelectedIndex].ToString();
			else
				strMode = cmbZoom.Text.ToString();
			if (strMode.Equals("Best Fit"))
			{
				axImageViewer1.View = 10;
				return;
			}
			if (strMode.Equals("Fit to Window"))
			{
				axImageViewer1.View = 9;
				return;
			}
			// The trailing "%" is cut off, so "75%" gives 75.
			imgSize = Convert.ToDouble(strMode.Substring(0, strMode.Length - 1)); 
			axImageViewer1.View = 8;
			axImageViewer1.ViewSize = imgSize;

		}//** end setImageZoom
		//******************************************************************
		//
		// Event handler to reset the zoom level
		//
		//******************************************************************

		private void cmbZoom_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Re-applies the zoom to the image now shown.
			setImageZoom();
		}//** end cmbZoom_SelectedIndexChanged

		//******************************************************************
		//
		// Event handlers for the scroll bmp buttons.
		//
		//******************************************************************
		private void cmdBMFirst_Click(object sender, System.EventArgs e)
		{
			// Only multi-page images react; the viewer is reloaded at page 1 and the zoom
			// re-applied, since each page is shown by a fresh LoadMultiPage call.
			if (txtPages.Text != "" && Convert.ToInt32(txtPages.Text) > 1)
			{
				string selFileName = lblDirectory.Text + @"\" + listFiles.Items[listFiles.SelectedIndex].ToString();
				curBitMapPage = 1;
				axImageViewer1.LoadMultiPage(selFileName,curBitMapPage);
				setImageZoom();
				txtCurPage.Text = curBitMapPage.ToString();
			}
		}//** end cmdBMFirst_Click
		//******************************************************************
		//
		// Event handler for making the previous BMP page visible
		//
		//******************************************************************
		private void cmdBMPrev_Click(object sender, System.EventArgs e)
		{
			if (txtPages.Text != "" && Convert.ToInt32(txtPages.Text) > 1)
			{
				string selFileName = lblDirectory.Text + @"\" + listFiles.Items[listFiles.SelectedIndex].ToString();
				// Stops at page 1.
				if (curBitMapPage > 1)
				{
					curBitMapPage -= 1;
					axImageViewer1.LoadMultiPage(selFileName,curBitMapPage);
					setImageZoom();
					txtCurPage.Text = curBitMapPage.ToString();
				}
			}
		}//** end cmdBMPrev_Click
		//******************************************************************
		//
		// Event handler for making the next BMP page visible
		//
		//******************************************************************
		private void cmdBMNext_Click(object sender, System.EventArgs e)
		{
			if (txtPages.Text != "" && Convert.ToInt32(txtPages.Text) > 1)
			{
				string selFileName = lblDirectory.Text + @"\" + listFiles.Items[listFiles.SelectedIndex].ToString();
				// Stops at the page count in txtPages; with 4 pages, page 4 stays put.
				if (curBitMapPage < Convert.ToInt32(txtPages.Text))
				{
					curBitMapPage += 1;
					axImageViewer1.LoadMultiPage(selFileName,curBitMapPage);
					setImageZoom();
					txtCurPage.Text = curBitMapPage.ToString();
				}
			}
		}//** end cmdBMNext_Click
		//******************************************************************
		//
		// Event handler for making the last BMP page visible
		//
		//******************************************************************
		private void cmdBMLast_Click(object sender, System.EventArgs e)
		{
			if (txtPages.Text != "" && Convert.ToInt32(txtPages.Text) > 1)
			{
				string selFileName = lblDirectory.Text + @"\" + listFiles.Items[listFiles.SelectedIndex].ToString();
				// Pages are 1-based, so the last page number is the page count itself.
				curBitMapPage = Convert.ToInt16(txtPages.Text);
				axImageViewer1.LoadMultiPage(selFileName,curBitMapPage);
				setImageZoom();
				txtCurPage.Text = curBitMapPage.ToString();
			}
		}//** end cmdBMLast_Click
		//******************************************************************
		//
		// Event handler for the exit menu option
		//
		//******************************************************************
		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			// Saves the shown file's values, closes the database connection, closes the form and
			// ends the application.
			SaveRecord();
			con.Close();
			this.Close();
			System.Windows.Forms.Application.Exit();
		}//** end menuFileExit_Click
		//******************************************************************
		//
		// Event handler for the open menu item
		//
		//******************************************************************
		private void menuFileOpen_Click(object sender, System.EventArgs e)
		{
			// bInitializing stays true for the whole open, so filling and selecting the list does
			// not trigger saves or views; a cancelled pick clears it again.
			bInitializing = true;
			TemplateSelect ts = new TemplateSelect();
			ts.pTemplatePath = strTemplatePath;
			ts.LoadTemplates();
			ts.pTitle = "Select Template to Open";
			ts.ShowDialog();
			string template = ts.pTemplate;
			ts.Dispose();
			this.Refresh();
			if (template.Equals(""))
			{
				bInitializing = false;
				return;
			}
			// The old list and panel are cleared first, since the new label/editor pairs are
			// appended to pnlProps.
			ClearTemplate();
			txtTemplateName.Text = template;
			strTemplateFile = Path.Combine(strTemplatePath, template + @".xml");
			InitializeTemplate(strTemplateFile);
			// InitializeTemplate selected item 0 while events were suppressed, so the first file
			// is shown here.
			ViewImage();
			bInitializing = false;
		}//** end menuFileOpen_Click
		//******************************************************************
		//
		// Create the dynamic property entries from the selected template
		//
		//******************************************************************
		private void InitializeTemplate(string templatePath)
		{
			// Reads the template's field arrays, which run in parallel: index i describes the same
			// field in every array.
			frmTemplate frmTmp = new frmTemplate(templatePath);
			this.lblDirectory.Text = frmTmp.pDefaultPath.ToString();
			string[] strLabels = frmTmp.pDocushareLabels;
			string[] strTypes = frmTmp.pDocushareTypes;		//Integer, String, List ...
			string[] strValidation = frmTmp.pDocushareValidation;
			string[] strRequired = frmTmp.pDocushareRequired; //True False
			string[] strDisplay = frmTmp.pDocushareDisplay; //True False
			string[] strOrder = frmTmp.pDocushareDisplayOrder; 
			string[] strList = frmTmp.pListValues;
			this.bSelectText = frmTmp.pSelectText;

		    this.isScriptedUpload = frmTmp.pIsScriptedUpload;
		    this.isCIMUpload = frmTmp.pIsCIMUpload;
         this.strIntakeFolder = frmTmp.pIntakeFolder;
		   
			// Pause between calls
			this.iDelay = frmTmp.pLoadDelay;

			frmTmp.Dispose();

			this.Refresh();

			// Choosing no file in LoadFiles cancels the open and blanks the template name.
			if (LoadFiles(frmTmp.pFilenameExtension))
			{
				// Query load data, Load the properties for the files
				LoadMappedFields(frmTmp.getDataTable());

				int cnt = 0;
				// fst is the row's top before the label-height step; each row sits 2 pixels lower
				// plus one label height, so with labels 33 high the rows start at 10, 45 and 80.
				int fst = 10;
				for (int i=0; i < strLabels.Length; i++)
				{
					// The load file name and fields not marked for display get no editor, so their
					// values are never typed here.
					if ((!strLabels[i].Trim().ToLower().Equals("load file name")) && (strDisplay[i].Trim().ToLower().Equals("true")))
					{
						pnlProps.Controls.Add(new Label());
						pnlProps.Controls[pnlProps.Controls.Count -1].Height = (pnlProps.Controls[pnlProps.Controls.Count -1].Height + 10);
						pnlProps.Controls[pnlProps.Controls.Count -1].Left = 0;
						pnlProps.Controls[pnlProps.Controls.Count -1].Width = 100;
						pnlProps.Controls[pnlProps.Controls.Count -1].Top = fst + (cnt * pnlProps.Controls[0].Height);
						pnlProps.Controls[pnlProps.Controls.Count -1].Text = strLabels[i].ToString();

						// Required fields get red labels.
						if (strRequired[i] == "True")
						{
							pnlProps.Controls[pnlProps.Controls.Count -1].ForeColor = System.Drawing.Color.Red;
						}
						// List fields get a combo filled from '|'-separated values, e.g.
						// "Open|Closed" gives two items; all other types get a text box.
						if (strTypes[i].Trim().ToLower().Equals("list"))
						{
							ComboBox pnlCb1 = new ComboBox();
							string[] strListArr;

							strListArr = strList[i].Split(new Char [] {'|'});
							for (int j=0; j < strListArr.Length; j++)
							{
								pnlCb1.Items.Add(strListArr[j].ToString());
							}
							pnlProps.Controls.Add(pnlCb1);
							pnlProps.Controls[pnlProps.Controls.Count -1].Height = pnlProps.Controls[pnlProps.Controls.Count -2].Height;
							pnlProps.Controls[pnlProps.Controls.Count -1].Left = 110;
							pnlProps.Controls[pnlProps.Controls.Count -1].Width = pnlProps.Width - 140;
							pnlProps.Controls[pnlProps.Controls.Count -1].Top = pnlProps.Controls[pnlProps.Controls.Count -2].Top;
						}
						else
						{
							pnlProps.Controls.Add(new TextBox());
							pnlProps.Controls[pnlProps.Controls.Count -1].Height = pnlProps.Controls[pnlProps.Controls.Count -2].Height;
							pnlProps.Controls[pnlProps.Controls.Count -1].Left = 110;
							pnlProps.Controls[pnlProps.Controls.Count -1].Width = pnlProps.Width - 140;
							pnlProps.Controls[pnlProps.Controls.Count -1].Top = pnlProps.Controls[pnlProps.Controls.Count -2].Top;
						}
						// Leaving an editor saves the whole panel, entering one may select its
						// text, and Ctrl+N in it saves and moves to the next file.
						pnlProps.Controls[pnlProps.Controls.Count -1].LostFocus +=new EventHandler(this.DataEntry_Handler);
						pnlProps.Controls[pnlProps.Controls.Count -1].GotFocus +=new EventHandler(this.DataFocus_Handler);
						pnlProps.Controls[pnlProps.Controls.Count -1].KeyDown +=new KeyEventHandler(this.DataKeyDown_Handler);
						fst = fst + 2;
						cnt = cnt + 1;
					}
				}
				// Selection events are suppressed at this point, so curFileIndex is set by hand to
				// match.
				listFiles.SelectedIndex = 0;
				curFileIndex = 0;
			}
			else
			{
				txtTemplateName.Text = "";
			}

			frmTmp.Dispose();
			frmTmp = null;
		}
		//******************************************************************
		//
		// Event handlers for the dynamically creates screen props.
		//
		//******************************************************************
		private void DataEntry_Handler(object sender, System.EventArgs e)
		{
			// Each editor that loses focus writes the whole panel for the current file.
			SaveRecord();
		}

		private void DataFocus_Handler(object sender, System.EventArgs e)
		{
			// The runtime type name must match exactly, so only plain ComboBox and TextBox editors
			// get their text selected.
			if (bSelectText)
			{
				if (sender.GetType().ToString().Equals("System.Windows.Forms.ComboBox"))
				{
					System.Windows.Forms.ComboBox cb = (System.Windows.Forms.ComboBox)sender;
					cb.SelectAll();
				}
				else if (sender.GetType().ToString().Equals("System.Windows.Forms.TextBox"))
				{
					System.Windows.Forms.TextBox tb = (System.Windows.Forms.TextBox)sender;
					tb.SelectAll();
				}
			}
		}
		private void DataKeyDown_Handler(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+N saves, then moves to the next file.
			if (e.Control && e.KeyCode == Keys.N)
			{
				this.SaveRecord();
				this.FileNext();
			}
		}

		//******************************************************************
		//
		// Load files from the select directory into the list box
		//
		//******************************************************************
		private bool LoadFiles(string fileExt)
		{
			// Shows a file dialog whose chosen file names the batch folder and extension, then
			// lists every file of that extension in that folder; returns false on cancel or error.
			StringBuilder filter;
			string selPath; 	
	
			// The filter index counts the entries up to the first whose pattern contains
			// "*.<ext>"; for "tif" it stops at 5, the TIFF entry, and an unlisted extension runs
			// on to 7, "All files".
			int FilterIndex = 1;			
			filter = new StringBuilder(200);
	
			//Build the extension filter and set the filter index to match the extension we are searching
			filter.Append(@"Windows Bitmap (*.bmp)|*.bmp");
			if (!(filter.ToString().Contains(@"*." + fileExt.ToLower()))) { FilterIndex += 1; }

			filter.Append(@"|Graphic Interchange Format (*.gif)|*.gif");
			if (!(filter.ToString().Contains(@"*." + fileExt.ToLower()))) { FilterIndex += 1; }
			
			filter.Append(@"|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg");
			if (!(filter.ToString().Contains(@"*." + fileExt.ToLower()))) { FilterIndex += 1; }
			
			filter.Append(@"|Portable Network Graphics (*.png)|*.png");
			if (!(filter.ToString().Contains(@"*." + fileExt.ToLower()))) { FilterIndex += 1; }
			
			filter.Append(@"|Tagged Image File Format (*.tif;*.tiff)|*.tif;*.tiff");
			if (!(filter.ToString().Contains(@"*." + fileExt.ToLower()))) { FilterIndex += 1; }
			
			filter.Append(@"|PDF (*.pdf)|*.pdf");
			if (!(filter.ToString().Contains(@"*." + fileExt.ToLower()))) { FilterIndex += 1; }
			
			filter.Append(@"|All files (*.*)|*.*");

			try
			{
				this.openFileDialog1.InitialDirectory = lblDirectory.Text;
				this.openFileDialog1.Title = "Select file to open to select all files in directory";
				this.openFileDialog1.FileName = "";
				this.openFileDialog1.DefaultExt = "pdf";
				this.openFileDialog1.Filter = filter.ToString();
				this.openFileDialog1.FilterIndex = FilterIndex;

				this.openFileDialog1.ShowDialog();
				// A cancelled dialog leaves FileName empty.
				if (this.openFileDialog1.FileName.Equals(""))
				{
					return false;
				}
				// The file's folder is the batch folder, and its extension, with its dot, makes the
				// pattern. For example, "C:\scans\a.TIF" gives "C:\scans" and the pattern "*.TIF".
				lblDirectory.Text = Path.GetDirectoryName(this.openFileDialog1.FileName);
				strFileListExtension = Path.GetExtension(this.openFileDialog1.FileName);
				selPath = @"*" + strFileListExtension;
	
				loadFileList(lblDirectory.Text, selPath);

				return true;
			}
			catch (Exception cmdException) 
			{
				Status st = new Status(cmdException.Message);
				st.ShowDialog();
				st.Dispose();
			}
			return false;
		}//** end LoadFiles
		//******************************************************************
		//
		// Reset the List data type value that was previous loaded before 
		// being overwritten by a load error.
		//
		//******************************************************************
		private void ResetListDataTypeItems()
		{
			// For List-typed load rows, clears ExpressionValue and then copies each row's own
			// typed value into ExpressionExpanded where a matching value row exists.
			strSQL = "update [mapped properties to load] set expressionvalue='' where [DataType]='List';";
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during ResetListDataTypeItems", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}	

			strSQL = "update [Mapped Properties to Load] a, [File Property Data] b "
				 + "set a.ExpressionExpanded=a.Property_Value "
				 + "where a.DataType = 'List' and a.DocId = b.DocId and a.Property_Label = b.Property_Label;";

			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during ResetListDataTypeItems", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
		}//** end ResetListDataTypeItems
		//******************************************************************
		//
		// Load local database with filenames.
		//
		//******************************************************************
		private void loadFileList(string fPath, string fExt)
		{
			// Fills listFiles with the folder's files matching fExt and makes sure each has a
			// [Batch Data] row; a new batch, or a reuse the user declines, replaces all batch rows
			// and starts every file's values empty.
			int iIndex = -1;
			string strFileName;
			string dbBatchFolder = "";
			bool bDataMatches = false;
			object bDataExists;
          

			// Any row for this folder means the batch was worked on before.
			strSQL = "select distinct [Batch_Folder] from [Batch Data] where Batch_Folder='" + fSQL(lblDirectory.Text.ToString()) + "';";
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				bDataExists = cmd.ExecuteScalar();
				if (bDataExists != null)
					dbBatchFolder = bDataExists.ToString();
				else
					dbBatchFolder = "";
			}
			catch(Exception ex)
			{
				dbBatchFolder = "";
				System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during loadFileList", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}	

			if (!dbBatchFolder.Equals(""))
			{
				DialogResult msgRslt = System.Windows.Forms.MessageBox.Show(this, "Batch already exists in database. Use existing property values?", "Reuse Properties?",  MessageBoxButtons.YesNo, MessageBoxIcon.Information);

				if (msgRslt == DialogResult.No)
					bDataMatches = false;
				else
					bDataMatches = true;
			}

			if (!bDataMatches)
			{
				// All batch rows are deleted, not only those of this folder.
				strSQL = @"delete from [Batch Data];";
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = strSQL;
				cmd.ExecuteNonQuery();
			}

			DirectoryInfo di = new DirectoryInfo(fPath);
			listFiles.Items.Clear();

			// fExt is a pattern such as "*.tif".
			foreach (FileInfo fi in di.GetFiles(fExt))
			{
				strFileName = fi.Name;
				listFiles.Items.Add(strFileName, true);
				iIndex = listFiles.Items.IndexOf(strFileName);
				// A reused batch has no row yet for a file added to the folder since, so it gets one
				// as in a new batch.
				if ((!bDataMatches) || (GetDocIdFromDB(iIndex, true) < 0))
				{
					// New rows start checked, stored as -1.
					strSQL = "insert into [Batch Data] (Batch_Folder, FileName, isChecked) "
						+ "values ('" + fSQL(lblDirectory.Text) + "','" + fSQL(strFileName) + "', -1);";
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = strSQL;
					cmd.ExecuteNonQuery();

					// The check mark is then set from the stored value.
					listFiles.SetItemChecked(iIndex, System.Convert.ToBoolean(GetBatchFileCheckStatusFromDB(iIndex)));

				}
				else
				{
					listFiles.SetItemChecked(iIndex, System.Convert.ToBoolean(GetBatchFileCheckStatusFromDB(iIndex)));
				}
			}
			// A fresh batch gets an empty value row for every file and field.
			if (!bDataMatches)
			{
				ResetFileMetaData();
			}
		}//** end loadFileList
		//******************************************************************
		//
		// Load mapped fields
		//
		//******************************************************************
		private void LoadMappedFields(DataTable dt)
		{
			// Replaces [Mapped Fields] with one row per template grid row; Yes/No columns store 1
			// when the cell reads "True" and 0 otherwise.
			strSQL = "delete from [Mapped Fields];";
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			cmd.ExecuteNonQuery();

			// The template is opened again only for its grid column names.
			frmTemplate fm = new frmTemplate(strTemplateFile);
			for (int x=0; x < dt.Rows.Count; x++)
			{
				strSQL = "insert into [Mapped Fields] ";
				strSQL += "(Docushare_Property, Property_Label, DataType, [Length], Required,";
				strSQL += "Include, Display, [Order], IsExpression, ExpressionValue) Values (";
				strSQL += "'" + fSQL(dt.DefaultView[x][fm.pGRID_PROPERTY_COLUMN].ToString()) + "',";
				strSQL += "'" + fSQL(dt.DefaultView[x][fm.pGRID_LABEL_COLUMN].ToString()) + "',";
				strSQL += "'" + fSQL(dt.DefaultView[x][fm.pGRID_DATATYPE_COLUMN].ToString()) + "',";
				strSQL += "'" + fSQL(dt.DefaultView[x][fm.pGRID_LENGTH_COLUMN].ToString()) + "',";
				if (dt.DefaultView[x][fm.pGRID_REQUIRED_COLUMN].ToString().Equals("True"))
				{
					strSQL += "1,";
				}
				else
				{
					strSQL += "0,";
				}
				if (dt.DefaultView[x][fm.pGRID_INCLUDE_COLUMN].ToString().Equals("True"))
				{
					strSQL += "1,";
				}
				else
				{
					strSQL += "0,";
				}
				if (dt.DefaultView[x][fm.pGRID_DISPLAY_COLUMN].ToString().Equals("True"))
				{
					strSQL += "1,";
				}
				else
				{
					strSQL += "0,";
				}
				strSQL += "'" + fSQL(dt.DefaultView[x][fm.pGRID_ORDER_COLUMN].ToString()) + "',";
				if (dt.DefaultView[x][fm.pGRID_EXPRESSION_COLUMN].ToString().Equals("True"))
				{
					strSQL += "1,";
				}
				else
				{
					strSQL += "0,";
				}
				strSQL += "'" + dt.DefaultView[x][fm.pGRID_EXPRESSION_VALUE_COLUMN].ToString().Replace("'", "''") + "')";
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = strSQL;
				cmd.ExecuteNonQuery();
			}
			fm.Dispose();
			fm = null;
		}//** end LoadMappedFields
		//******************************************************************
		//
		// Event handler for the Close menu item
		//
		//******************************************************************
		private void menuFileClose_Click(object sender, System.EventArgs e)
		{
			ClearTemplate();
		}//** end menuFileClose_Click

		//******************************************************************
		//
		// Close out the current template.
		//
		//******************************************************************
		private void ClearTemplate()
		{
			// Resets the form to having no template: name, folder, viewer, list and panel are
			// emptied, and any PDF control is removed so the image group shows.
			this.Text = System.Windows.Forms.Application.ProductName;
			txtTemplateName.Text = "";
			lblDirectory.Text = "";
			axImageViewer1.FileName = "";
			txtCurPage.Text = "";
			txtPages.Text = "";
			listFiles.Items.Clear();
			pnlProps.Controls.Clear();

			if (axPdf1 != null)
			{
				this.Controls.Remove(axPdf1);
				axPdf1.Dispose();
				axPdf1 = null;
				this.grpImg.Visible = true;
			}
		}//** end ClearTemplate()
		//******************************************************************
		//
		// Event handler for the save record button.
		//
		//******************************************************************
		private void SaveRecord()
		{
			// Rewrites every value row of the file at curFileIndex: deletes them, inserts a null
			// value per non-filename mapped field, then updates each from its panel pair; fields
			// without an editor end up null.
			int txtDocId = -1;

			// Nothing is saved while no file is selected or before one has been shown.
			if (listFiles.SelectedIndex == -1) return;

			if (curFileIndex == -1)
			{
				return;
			}

			txtDocId = GetDocIdFromDB(curFileIndex, false);
			if (txtDocId >= 0)
			{
				strSQL = "delete from [File Property Data] where DocId=" + txtDocId.ToString() + ";";

				cmd.CommandType = CommandType.Text;
				cmd.CommandText = strSQL;
				cmd.ExecuteNonQuery();
				strSQL = "insert into [File Property Data] (DocId, Property_Label, Property_Value) "
					+ "SELECT '" + txtDocId.ToString()
					+ "' AS DocID, [Mapped Fields].Property_Label, Null AS Property_Value "
					+ "FROM [Mapped Fields] "
					+ "WHERE ((([Mapped Fields].Docushare_Property)<>'filename'));";
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = strSQL;
				cmd.ExecuteNonQuery();

				string strCtrlName = null;
				string strCtrlValue = null;
				int i = 0;
				// Controls are read two at a time, the label text as the property label and the
				// editor text as the value.
				while (i < pnlProps.Controls.Count)
				{
					strCtrlName = pnlProps.Controls[i++].Text.ToString();
					strCtrlValue = pnlProps.Controls[i++].Text.ToString();
					Console.WriteLine("SaveRecord:  name=" + strCtrlName.ToString() + "  value=" + strCtrlValue.ToString());
					strSQL = "update [File Property Data] set [Property_Value]='" + fSQL(strCtrlValue.ToString()) + "'"
						+ " where ((DocId=" + txtDocId.ToString() + ") AND ([Property_Label]='"
						+ fSQL(strCtrlName.ToString()) + "'));";
					Console.WriteLine(strSQL);
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = strSQL;
					cmd.ExecuteNonQuery();

				}

			}


		}//** end SaveRecord

		//******************************************************************
		//
		// Reset the metadata values in the database table.
		//
		//******************************************************************
		private bool ResetFileMetaData()
		{
			// Replaces [File Property Data] with the cross product of batch files and non-filename
			// mapped fields, each with an empty value, so 3 files and 4 fields give 12 rows; it
			// uses its own command and always returns true.
			OdbcCommand cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			cmd1.CommandType = CommandType.Text;

			strSQL = "delete from [File Property Data];";
			cmd1.CommandText = strSQL;
			cmd1.ExecuteNonQuery();

			strSQL = "INSERT INTO [File Property Data] ( DocID, Property_Label, Property_Value ) "
				+ "SELECT [Batch Data].DocId, [Mapped Fields].Property_Label, '' AS Expr1 "
				+ "FROM [Batch Data], [Mapped Fields] "
				+ "WHERE ((([Mapped Fields].Docushare_Property)<>'filename'));";
			cmd1.CommandText = strSQL;
			cmd1.ExecuteNonQuery();
			cmd1.Dispose();
			cmd1 = null;
			return true;
		}//** end ResetFileMetaData

		//******************************************************************
		//
		// Retrieve the Doc Id from the database.
		//
		//******************************************************************
		private int GetDocIdFromDB(int fIndex, bool ignoreChecked)
		{
			// Finds the DocId of the file at fIndex within the current folder; -1 when there is no
			// row or, unless ignoreChecked is true, no selected list item.
			string currFileName = "";
			int txtDocId = -1;

			if ((!ignoreChecked) && (listFiles.SelectedIndex == -1))
			{
				return txtDocId;
			}

			currFileName = listFiles.Items[fIndex].ToString();

			strSQL = "select DocID from [Batch Data] where ";
			strSQL += "[Batch_Folder]='" + fSQL(lblDirectory.Text.ToString()) + "' and ";
			strSQL += "[FileName]='" + fSQL(currFileName) + "';";
			
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = strSQL;
			try
			{
				// A missing row gives null from ExecuteScalar, whose ToString throws, so -1 is
				// kept.
				txtDocId = Convert.ToInt32(cmd.ExecuteScalar().ToString());
			}
			catch(Exception)
			{
			}	

			return txtDocId;
		}//** end GetDocIdFromDB

		//******************************************************************
		//
		// Expand the expressions for a file
		//
		//******************************************************************
		private void LoadExpressionsToProcess()
		{
			// Rebuilds [Mapped Properties to Load] from scratch: the template fields are reloaded,
			// each batch file gets a "Load File Name" row with its file name as value, and each
			// typed value is joined to its field.
			frmTemplate fm = new frmTemplate(strTemplateFile);
			LoadMappedFields(fm.getDataTable());
			fm.Dispose();
			fm = null;

			cmd.CommandType = CommandType.Text;
			cmd.CommandText = "delete from [Mapped Properties to Load]";
			cmd.ExecuteNonQuery();

			// Add the filename as property since it is required for the dsx
			strSQL = "INSERT INTO [Mapped Properties to Load] ( DocId, FileName, Docushare_Property, ";
			strSQL += "Property_Label, DataType, [Length], Required, Include, Display, [Order], IsExpression, ExpressionValue, ";
			strSQL += "Property_Value ) ";
			strSQL += "SELECT [Batch Data].DocId, [Batch Data].FileName, ";
			strSQL += "[Mapped Fields].Docushare_Property, [Mapped Fields].Property_Label, ";
			strSQL += "[Mapped Fields].DataType, [Mapped Fields].[Length],  [Mapped Fields].Required, ";
			strSQL += "[Mapped Fields].Include, [Mapped Fields].Display, [Mapped Fields].[Order], [Mapped Fields].IsExpression, ";
			strSQL += "[Mapped Fields].ExpressionValue, [Batch Data].FileName ";
			strSQL += "FROM [Batch Data], [Mapped Fields] ";
			strSQL += "WHERE ((([Mapped Fields].Property_Label)='Load File Name'));";

			
			cmd.CommandText = strSQL;
			cmd.ExecuteNonQuery();


			// Load the non-expression values
			strSQL = "INSERT INTO [Mapped Properties to Load] ( DocId, FileName, ";
			strSQL += "Docushare_Property, Property_Label, DataType, [Length], Required, ";
			strSQL += "Include, Display, [Order], IsExpression, ExpressionValue, Property_Value ) ";
			strSQL += "SELECT [Batch Data].DocId, [Batch Data].FileName, ";
			strSQL += "[Mapped Fields].Docushare_Property, ";
			strSQL += "[Mapped Fields].Property_Label, [Mapped Fields].DataType, [Mapped Fields].[Length], ";
			strSQL += "[Mapped Fields].Required, [Mapped Fields].Include, [Mapped Fields].Display, [Mapped Fields].[Order], ";
			strSQL += "[Mapped Fields].IsExpression, [Mapped Fields].ExpressionValue, ";
			strSQL += "[File Property Data].Property_Value ";
			strSQL += "FROM [Batch Data] INNER JOIN ([File Property Data] ";
			strSQL += "INNER JOIN [Mapped Fields] ON [File Property Data].Property_Label = ";
			strSQL += "[Mapped Fields].Property_Label) ON [Batch Data].DocId = ";
			strSQL += "[File Property Data].DocID;";
			
			cmd.CommandText = strSQL;
			cmd.ExecuteNonQuery();

			// Clear out the mapped prop expression expanded values.
			strSQL = "update [Mapped Properties to Load] set [ExpressionExpanded]=null;";
			cmd.CommandText = strSQL;
			cmd.ExecuteNonQuery();

		}//** end LoadExpressionsToProcess
		//******************************************************************
		//
		// Expand the expression column for a file
		//
		//******************************************************************
		private bool UpdateExpressions()
		{
			// Expands one expression row per call and returns true, or returns false when no
			// unexpanded expression row remains; ExpandDataSet loops on it.
			string strFileName = "";
			string dmsProp = "";
			string dmsValue = "";
			string replStr = "";
			string valStr = "";
			string tmpValue = "";
			System.IO.FileInfo fi = null;
			string fileExt = ""; 


			cmd.CommandType = CommandType.Text;
			strSQL = "SELECT [Mapped Properties to Load].FileName, [Mapped Properties to Load].[Docushare_Property], "
				+ "[Mapped Properties to Load].ExpressionValue, [Mapped Properties to Load].ExpressionExpanded "
				+ "FROM [Mapped Properties to Load] WHERE ((([Mapped Properties to Load].ExpressionExpanded) is null )"
				+ " AND (([Mapped Properties to Load].IsExpression)=-1));";
			cmd.CommandText = strSQL;
			OdbcDataReader dr1 = cmd.ExecuteReader();
			if (!dr1.HasRows)
			{
				dr1.Close();
				dr1 = null;
				return false;
			}
			if (dr1.HasRows)
			{
				dr1.Read();
				strFileName = dr1.GetString(0);
				dmsProp = dr1.GetString(1);
				valStr = dr1.GetString(2);
				// Only the "filename" property gets the file's extension appended.
				if (dmsProp.Equals("filename"))
				{
					fi = new FileInfo(strFileName);
					fileExt = fi.Extension;
					fi = null;
				}
			}
			dr1.Close();
			dr1 = null;

			OdbcCommand cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			// Matches each "{...}" token; DATE, TIME, MONTH, DAY, YEAR and USERNAME take values
			// from the clock or the user account, and any other name refers to a property of the
			// same file.
			Regex r1 = new Regex(@"(\{[^\}]+\})");
			 
			for (Match m1 = r1.Match(valStr); m1.Success; m1 = m1.NextMatch()) 
			{
				replStr = m1.Groups[1].Value;
				tmpValue = m1.Groups[1].Value.Substring(1, m1.Groups[1].Value.Length - 2);
				if (tmpValue.Equals("DATE"))
				{
					valStr = valStr.Replace(replStr, DateTime.Now.Date.ToShortDateString());
					// Every "/" in the expression is removed here, not only those in the inserted
					// date.
					valStr = valStr.Replace("/", "");
				}
				else if (tmpValue.Equals("TIME"))
				{
					valStr = valStr.Replace(replStr, DateTime.Now.ToShortTimeString());
				}
				else if (tmpValue.Equals("MONTH"))
				{
					valStr = valStr.Replace(replStr, DateTime.Now.Month.ToString());
				}
				else if (tmpValue.Equals("DAY"))
				{
					valStr = valStr.Replace(replStr, DateTime.Now.Day.ToString());
				}
				else if (tmpValue.Equals("YEAR"))
				{
					valStr = valStr.Replace(replStr, DateTime.Now.Year.ToString());
				}
				else if (tmpValue.Equals("USERNAME"))
				{
					valStr = valStr.Replace(replStr, Environment.UserName);
				}
				else
				{
					// The token is read as the typed value of another property of the same file;
					// no row gives an empty string.
					strSQL = "SELECT [Mapped Properties to Load].Property_Value "
						+ "FROM [Mapped Properties to Load] WHERE ( "
						+ "(([Mapped Properties to Load].FileName)='"
						+ fSQL(strFileName) + "') AND "
						+ "(([Mapped Properties to Load].Docushare_Property)='"
						+ fSQL(tmpValue) + "'));";

					cmd1.CommandText = strSQL;
					try
					{
						dmsValue = cmd1.ExecuteScalar().ToString();
					}
					catch(Exception)
					{
						dmsValue = "";
					}

					// Double quotes are doubled in the inserted value.
					dmsValue = System.Text.RegularExpressions.Regex.Replace(dmsValue, "\"", "\"\"");
					valStr = valStr.Replace(replStr, dmsValue);
				}
			}
			// Example: "{custno}_{USERNAME}" on the filename property of "a.tif", with custno
			// "123" and user "user1", becomes "123_user1.tif".
			valStr = valStr + fileExt;

			// A non-null value takes the row out of the next call's query; every row of that file
			// name and property gets the same result.
			strSQL = "UPDATE [Mapped Properties to Load] SET "
				+ "[Mapped Properties to Load].ExpressionExpanded = '"
				+ valStr.Replace("'", "''") + "' "
				+ "WHERE ((([Mapped Properties to Load].FileName)='"
				+ fSQL(strFileName) + "') AND "
				+ "(([Mapped Properties to Load].Docushare_Property)='"
				+ dmsProp.Replace("'", "''")
				+ "') AND (([Mapped Properties to Load].IsExpression)=-1));";

			cmd1.CommandText = strSQL;
			cmd1.ExecuteNonQuery();

			cmd1.Dispose();
			cmd1 = null;

			return true;
		}//** end UpdateExpressions
		//******************************************************************
		//
		// Validates the data for loading.
		//
		//******************************************************************
		private bool ProofContentReport(bool bShowReport)
		{
			// Checks the batch before sending: expands expressions, then looks for checked files
			// with no value rows, duplicate expanded file names, and required properties that are
			// empty, too long or of the wrong type. Failures go to an HTML report shown only when
			// bShowReport is true; returns true when nothing failed.
			string strSQL = "";
			bool bLoadOk = true;					// Proofs files to be loaded without loader error
			string strPreLoadErrors = "";			// Errors committed before mapping process
			int cntErrors = 0;					// Maximum length of the property
			bool isErrors = false;					// Flag to indicate errors detected during proof
			
			// Validate the checked list box data before attempting a load and expansion.
			if (listFiles.CheckedItems.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show(this, "No files checked for loading", "No Data to Process", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return false;
			}
			
			if (File.Exists(strProofFile))
			{
				File.Delete(strProofFile);	//Remove old version
			}

			// Perform batch wide mapping, expansions, and required proofs
			ExpandDataSet();

			OdbcCommand cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			cmd1.CommandType = CommandType.Text;

			// Validate and checked list boxes data
			cmd1.CommandText = @"SELECT [File Property Data].Property_Label FROM [Batch Data] INNER JOIN [File Property Data] ON [Batch Data].DocId = [File Property Data].DocID WHERE ((([Batch Data].isChecked)<>0));";

			// Fails at once when no checked file has any value row.
			OdbcDataReader dr1 = cmd1.ExecuteReader();
			if (!dr1.HasRows)
			{
				System.Windows.Forms.MessageBox.Show(this, "No property values entered. Enter property data.", "Data Entry Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				dr1.Close();
				dr1 = null;
				bLoadOk = false;
				return bLoadOk;
			}
			dr1.Close();


			// Check for duplicates
			dr1 = null;

			// Expanded file names that occur more than once anywhere in the load table are listed
			// for each checked file carrying one; any such row fails the proof.
			strSQL = @"SELECT [Mapped Properties to Load].FileName, [Mapped Properties to Load].ExpressionExpanded FROM [Mapped Properties to Load] INNER JOIN [Batch Data] ON [Mapped Properties to Load].DocId = [Batch Data].DocId WHERE ((([Mapped Properties to Load].ExpressionExpanded) In (SELECT [ExpressionExpanded] FROM [Mapped Properties to Load] As Tmp GROUP BY [ExpressionExpanded] HAVING Count(*)>1 )) AND (([Mapped Properties to Load].Docushare_Property)='filename') AND (([Batch Data].isChecked)<>0)) ORDER BY [Mapped Properties to Load].FileName, [Mapped Properties to Load].ExpressionExpanded;";

			cmd1.CommandType = CommandType.Text;
			cmd1.CommandText = strSQL;
			OdbcDataReader dr2 = cmd1.ExecuteReader();

			if (dr2.HasRows)
			{
				strPreLoadErrors = "<H2>Duplicate FileNames Found</H2>\n";
				strPreLoadErrors += "<table border=1>\n";
				strPreLoadErrors += "<tr>\n";
				strPreLoadErrors += "<th>Original FileName\n";
				strPreLoadErrors += "<th>Destination FileName\n";
				strPreLoadErrors += "<th>Status\n"; 
				while (dr2.Read())
				{
					strPreLoadErrors += "<tr>\n";
					strPreLoadErrors += "<td>" + dr2.GetString(0).ToString() + "\n";
					strPreLoadErrors += "<td>" + dr2.GetString(1).ToString() + "\n";
					strPreLoadErrors += "<td><b>ERROR</b>\n";
				}
				strPreLoadErrors += "</table>\n";
				dr2.Close();
				dr2 = null;
				bLoadOk = false;
				isErrors = true;
			}
			else
			{
				strPreLoadErrors = "";
				dr2.Close();
				dr2 = null;
			}

			cmd1.CommandType = CommandType.Text;

			// Required properties of the checked files
			strSQL = @"SELECT [Mapped Properties to Load].FileName, [Mapped Properties to Load].Property_Label, [Mapped Properties to Load].DataType, [Mapped Properties to Load].Length, [Mapped Properties to Load].Required, [Mapped Properties to Load].Include, [Mapped Properties to Load].Display, [Mapped Properties to Load].Order, [Mapped Properties to Load].IsExpression, [Mapped Properties to Load].ExpressionValue, [Mapped Properties to Load].ExpressionExpanded, [Mapped Properties to Load].Property_Value FROM [Batch Data] INNER JOIN [Mapped Properties to Load] ON [Batch Data].FileName = [Mapped Properties to Load].FileName WHERE ((([Mapped Properties to Load].Required)<>0) AND (([Batch Data].isChecked)<>0) AND (([Mapped Properties to Load].Docushare_Property)<>'filename')) ORDER BY [Mapped Properties to Load].FileName, [Mapped Properties to Load].Property_Label";
			
			cmd1.CommandText = strSQL;
			OdbcDataReader dr3 = cmd1.ExecuteReader();
			// With no required rows to check and no duplicates the proof succeeds without writing
			// a report.
			if (!dr3.HasRows)
			{
				if (bLoadOk)
				{
					if (bShowReport)
					{
						System.Windows.Forms.MessageBox.Show(this, "No proofing errors found!", "Proof" ,System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
					}
					dr3.Close();
					dr3 = null;
					return bLoadOk;
				}
			}

			System.IO.StreamWriter of = new System.IO.StreamWriter(strProofFile, false, System.Text.Encoding.ASCII);
			of.WriteLine("<html>");
			of.WriteLine("<head><title>" + lblDirectory.Text.ToString() + "</title></head>");
			of.WriteLine("<body>");
			of.WriteLine("<H1>Proof function on " + DateTime.Now.ToString() + "</H1>");
			of.WriteLine(strPreLoadErrors);
			of.WriteLine("<H2>Proof Errors</H2>");
			of.WriteLine("<table border=1>");
			of.Write("<tr>");
			of.Write("<th>FileName</th>");					// 0
			of.Write("<th>Property Label</th>");			// 1
			of.Write("<th>DataType</th>");					// 2
			of.Write("<th>Length</th>");						// 3
			of.Write("<th>Required</th>");					// 4
			of.Write("<th>Include</th>");						// 5
			of.Write("<th>Display</th>");						// 6
			of.Write("<th>Order</th>");						// 7
			of.Write("<th>IsExpression</th>");				// 8
			of.Write("<th>Expression Value</th>");			// 9
			of.Write("<th>Expanded Expression</th>");		// 10
			of.Write("<th>Property Value</th>");			// 11
			of.Write("<th>&nbsp;</th>");						// Message
			of.WriteLine("</tr>");
			StringBuilder sb = new StringBuilder(200);
			while (dr3.Read())
			{
				sb.Clear();
				// bLoadOk holds this row's result; isErrors keeps the batch's.
				bLoadOk = true; 
				string fn = dr3.GetString(0).ToString().Trim();
				string fpl = dr3.GetString(1).ToString().Trim();					// Label
				string ft = dr3.GetString(2).ToString().Trim();						// Datatype
				string fl = dr3.GetString(3).ToString().Trim();						// Length
				// Yes/No columns are read as integers, non-zero meaning true.
				string fr = (dr3.GetInt32(4) == 0 ? "False" : "True");
				string fi = (dr3.GetInt32(5) == 0 ? "False" : "True");
				string fd = (dr3.GetInt32(6) == 0 ? "False" : "True");
				string fo = dr3.GetString(7).ToString().Trim();
				string fe = (dr3.GetInt32(8) == 0 ? "False" : "True");
				string fvl = "";
				string feval = "";
				string fvval = "";
				// A null value makes GetString throw, and the text then stays empty.
				try
				{
					fvl = dr3.GetString(9).ToString();
				}
				catch (Exception) { }
				try
				{
					feval = dr3.GetString(10).ToString();
				}
				catch (Exception) { }
				try
				{
					fvval = dr3.GetString(11).ToString();
				}
				catch (Exception) { }
				sb.AppendLine("<tr>");
				addCell(ref sb, fn);
				addCell(ref sb, fpl);
				addCell(ref sb, ft);
				addCell(ref sb, fl);
				addCell(ref sb, fr);
				addCell(ref sb, fi);
				addCell(ref sb, fd);
				addCell(ref sb, fo);
				addCell(ref sb, fe);
				addCell(ref sb, fvl);
				try
				{
					// The field's length limit; a blank or non-numeric length becomes 0, which
					// means no limit.
					cntErrors = System.Convert.ToInt32(fl);
				}
				catch (Exception)
				{
					cntErrors = 0;
				}
				// A required expression that expanded to nothing is flagged in the
				// expanded-expression column.
				if (fe.Equals("True") && fr.Equals("True") && feval.Length == 0)
				{
					addCell(ref sb, "<b>ERROR1</b>");
					bLoadOk = false;
				}
				else
				{
					addCell(ref sb, feval);
				}
				if (fr.Equals("True"))
				{
					if (fe.Equals("True"))
					{
						if (feval.Trim().Equals(""))
						{
							addCell(ref sb, "<b>ERROR2</b>");
							bLoadOk = false;
						}
						else
						{
							addCell(ref sb, fvval);
						}
					}
					else	// Required values that are not expressions must not be empty
					{
						if (fvval.Trim().Length == 0)
						{
							addCell(ref sb, "<b>Empty string</b>");		
							bLoadOk = false;
						}
						else
						{
							addCell(ref sb, fvval);	
						}
					}
				}
				else
				{
					addCell(ref sb, fvval);
				}
				// Type checks use the typed value; only required rows reach here, so optional
				// properties are never type-checked. Integer "12a" fails, and so does an empty
				// value, since Convert.ToInt32 rejects an empty string.
				switch(ft)
				{
					case "String":
						if (cntErrors > 0)
						{
							if (fvval.Length > cntErrors)
							{
								addCell(ref sb, "<br>Length exceeds " + cntErrors + "");
								bLoadOk = false;
							}
						}
						break;
					case "Integer":
						if (cntErrors > 0)
						{
							if (fvval.Length > cntErrors)
							{
								addCell(ref sb, "<br>Length exceeds " + cntErrors + "");
								bLoadOk = false;
							}
						}
						try
						{
							int val = System.Convert.ToInt32(fvval);
						}
						catch (Exception)
						{
							addCell(ref sb, "<br>Cannot be converted to an Integer (Int32)");
							bLoadOk = false;
						}
						break;
					case "Float":
						try
						{
							decimal val = System.Convert.ToDecimal(fvval);
						}
						catch (Exception)
						{
							addCell(ref sb, "<br>Cannot be converted to a Float (decimal)");
							bLoadOk = false;
						}
						break;
					case "Date":
						try
						{
							DateTime dt = System.Convert.ToDateTime(fvval);
						}
						catch (Exception)
						{
							addCell(ref sb, "<br>Cannot be converted to a DateTime");
							bLoadOk = false;
						}
						break;
					case "Time":
						try
						{
							DateTime dt = System.Convert.ToDateTime(fvval);
						}
						catch (Exception)
						{
							addCell(ref sb, "<br>Cannot be converted to a DateTime");
							bLoadOk = false;
						}
						break;
					case "DateTime":
						try
						{
							DateTime dt = System.Convert.ToDateTime(fvval);
						}
						catch (Exception)
						{
							addCell(ref sb, "<br>Cannot be converted to a DateTime");
							bLoadOk = false;
						}
						break;
					default:
						break;
				}
				// Only failing rows go into the report.
				if (!bLoadOk)
				{
					of.WriteLine(sb.ToString());
					isErrors = true;
				}
			}
			of.WriteLine("</table>");
			of.WriteLine("</body>");
			of.WriteLine("</html>");
			of.Close();

			dr3.Close();
			dr3 = null;
			cmd1.Dispose();
			cmd1 = null;
			if (isErrors)
			{
				if (bShowReport)
				{
					HTMLBrowser window = new HTMLBrowser(strProofFile);
					window.ShowDialog();
					window.Dispose();
					window = null;
				}
			}
			else
			{
				if (bShowReport)
				{
					System.Windows.Forms.MessageBox.Show(this, "No proofing errors found!", "Proof" ,System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				}
			}
			// Any failed row or duplicate name fails the proof, not only the last row.
			return !isErrors;
		}//** end ProofContentReport

		//******************************************************************
		//
		// Add data cells for a proof row.
		//
		//******************************************************************
		private void addCell(ref System.Text.StringBuilder msg, string value)
		{
			// Blank values become &nbsp; so the bordered cell is still drawn.
			string txt = value.Trim();
			msg.Append("<td>");
			if (txt.Length > 0)
			{
				msg.Append(txt);
			}
			else
			{
				msg.Append("&nbsp;");
			}
			msg.Append("</td>");
		}//** end addCell

		//******************************************************************
		//
		// Validates the data for loading.
		//
		//******************************************************************
		private bool SendContentReport()
		{
			// After a silent proof, writes every included property of every file in the load table
			// to strProofFile and shows it when the template asks; false when the proof fails or
			// nothing is included.
			string strSQL = "";
			string strFileName;
			string strDocushareProp;
			int isInclude;
			int isDisplay;
			int IsExpression;
			string strExpressionExpanded;
			string strProperty_Value;
			bool bLoadOk = true;
			OdbcCommand cmd1 = null;
			

			if (File.Exists(strProofFile))
			{
				File.Delete(strProofFile);	//Remove old version
			}
			if (!ProofContentReport(false))
			{
				bLoadOk = false;
				return bLoadOk;
			}

			cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			cmd1.CommandType = CommandType.Text;
			strSQL = "SELECT [Mapped Properties to Load].FileName, [Mapped Properties to Load].Docushare_Property, ";
			strSQL += "[Mapped Properties to Load].Include, [Mapped Properties to Load].Display, [Mapped Properties to Load].IsExpression, ";
			strSQL += "[Mapped Properties to Load].ExpressionExpanded, [Mapped Properties to Load].Property_Value ";
			strSQL += "FROM [Mapped Properties to Load] ";
			strSQL += "WHERE ((([Mapped Properties to Load].Include)<>0)) ";
			// Rows are ordered by file, so the file header below is written once per file.
			strSQL += "ORDER BY FileName, Docushare_Property;";
			cmd1.CommandText = strSQL;
			OdbcDataReader dr1 = cmd1.ExecuteReader();
			if (!dr1.HasRows)
			{
				System.Windows.Forms.MessageBox.Show(this, "No data found to be loaded to DocuShare!", "Send", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				bLoadOk = false;
			}
			else
			{
				string tmpStr = "";
				System.IO.StreamWriter of = new System.IO.StreamWriter(strProofFile, false, System.Text.Encoding.ASCII);
				of.WriteLine("<html>");
				of.WriteLine("<head><title>" + lblDirectory.Text.ToString() + "</title></head>");
				of.WriteLine("<body>");
				of.WriteLine("<H1>Send Data Report generated on " + DateTime.Now.ToString() + "</H1>");
				of.WriteLine("<table border=1>");
				of.Write("<tr>");
				of.Write("<th>Docushare Property");
				of.WriteLine("<th>Property Value");
				while (dr1.Read())
				{
					strFileName = dr1.GetString(0).ToString();
					if (strFileName != tmpStr)
					{
						of.WriteLine("<tr><td colspan=2 align=left><b>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + strFileName + "</b>");
						tmpStr = strFileName;
					}
					else
					{
						tmpStr = strFileName;
					}
					strDocushareProp = dr1.GetString(1).ToString();
					isInclude = dr1.GetInt32(2);
					isDisplay = dr1.GetInt32(3);
					IsExpression = dr1.GetInt32(4);
					try
					{
						strExpressionExpanded = dr1.GetString(5).ToString();
					}
					catch (Exception)
					{
						strExpressionExpanded = "";
					}
					try
					{
						strProperty_Value = dr1.GetString(6).ToString();
					}
					catch (Exception)
					{
						strProperty_Value = "";
					}
					of.WriteLine("<tr>");
					of.WriteLine("<td>" + strDocushareProp);
					// Expression properties show their expanded value, others their typed value.
					if (IsExpression != 0)
					{
						of.WriteLine("<td>" + strExpressionExpanded + "&nbsp;");
					}
					else
					{
						of.WriteLine("<td>" + strProperty_Value + "&nbsp;");
					}
				}
				of.WriteLine("</table>");
				of.WriteLine("</body>");
				of.WriteLine("</html>");
				of.Close();

				frmTemplate fm = new frmTemplate(strTemplateFile);
				// Whether this listing is shown is a template setting.
				if (fm.pShowReport)
				{
					HTMLBrowser window = new HTMLBrowser(strProofFile);
					window.ShowDialog();
					window.Dispose();
					window = null;
				}
				fm.Close();
				fm.Dispose();
				fm = null;
			}
			dr1.Close();
			dr1 = null;
			cmd1.Dispose();
			cmd1 = null;
			return bLoadOk;
		}//** end SendContentReport
		//******************************************************************
		//
		// Remove previous service interface DSX file.  These files are used
		// for service interfaces that utilize the external DSX to transmit 
		// files and metadata to data stores.
		//
		//******************************************************************
		public void deleteDSX()
		{
			// Removes every .dsx script and its .log in the batch folder, so loadDSX runs only the
			// scripts of the latest generation.
			string[] strFiles = Directory.GetFiles(lblDirectory.Text.ToString(), @"*.dsx");
			if (strFiles.Length > 0)
			{
				for (int i=0; i < strFiles.Length; i++)
				{
					System.IO.File.Delete(strFiles[i].ToString());
					if (File.Exists(strFiles[i].ToString() + ".log"))
					{
						System.IO.File.Delete(strFiles[i].ToString() + ".log");
					}
				}
			}
		}//** end deleteDSX

		//******************************************************************
		//
		// Load all the scripted DSX files and capture the log file for all.
		//
		//******************************************************************
		public bool loadDSX()
		{
			// Runs every .dsx script in the batch folder in turn with the loader program, waiting
			// for each and gathering its log results into one load report; returns false when any
			// script's log fails.
			bool bpOk = true;
			int loadCnt;
			bool bCancel = false;

			// Delete target file if exits
			if (File.Exists(strLogReportFilePath))
			{
				File.Delete(strLogReportFilePath);
			}

			frmLoadDSXStatus loadStatus = new frmLoadDSXStatus();
			loadStatus.Show();
			// The main window is minimised while the status window shows progress, and restored in
			// the finally block.
			this.WindowState = FormWindowState.Minimized;
			loadStatus.WindowState = FormWindowState.Normal;

			// The report stays open across all scripts; ProcessLogFile appends one list per
			// script.
			System.IO.StreamWriter of = new System.IO.StreamWriter(strLogReportFilePath, false, System.Text.Encoding.ASCII);
			of.WriteLine("<html>");
			of.WriteLine("<head><title>" + lblDirectory.Text.ToString() + "</title></head>");
			of.WriteLine("<body>");
			of.WriteLine("<H2>Load Report on " + DateTime.Now.ToString() + "</H2>");
			of.WriteLine("<H3>Errors Encountered</H3>");
			of.WriteLine("<ul>");

			// The report and the status window are closed, and the main window restored, even when a
			// loader fails to start or leaves no log.
			try
			{
				string[] arrFileNames = System.IO.Directory.GetFiles(lblDirectory.Text.ToString(), @"*.dsx");

				if (arrFileNames.Length > 0)
				{
					for (int i = 0; (i < arrFileNames.Length) && (!bCancel); i += 1)
					{
						loadStatus.pLoadFile = arrFileNames[i].ToString();
						loadStatus.pLoadStatus = "Loading...";
						loadCnt = i + 1;
						loadStatus.pLoadCount = "Processing " + loadCnt + " of " + arrFileNames.Length;
						loadStatus.Refresh();

						this.statusBar1.Panels[0].Text = "Loading: " + arrFileNames[i].ToString();
						this.Refresh();

						Process proc = new Process();
						proc.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
						proc.StartInfo.WorkingDirectory = lblDirectory.Text.ToString();
						// The loader gets the quoted script path and runs with the batch folder as
						// working directory.
						proc.StartInfo.FileName = dsaxess_path;
						proc.StartInfo.Arguments = "\"" + arrFileNames[i].ToString() + "\"";

						proc.Start();
						// The UI thread waits here for each loader to end before the next one
						// starts.
						proc.WaitForExit();
						proc.Close();
						proc.Dispose();
						proc = null;

						if (iDelay > 0)
							Thread.Sleep(iDelay);

						// Each script ends with writelog "<script>.log", which is the file read
						// here.
						if (!ProcessLogFile(of, arrFileNames[i].ToString() + ".log"))
						{
							loadStatus.pLoadStatus = "Failed";
							bpOk = false;
						}
						else
						{
							loadStatus.pLoadStatus = "Loaded";
						}
						// The status window's cancel stops the run after the current script.
						if (loadStatus.pCancel)
						{
							bCancel = true;
						}
					}
				}
			}
			finally
			{
				of.WriteLine("</ul>");
				of.WriteLine("</body>");
				of.WriteLine("</html>");
				of.Flush();
				of.Close();
				this.WindowState = FormWindowState.Normal;
				loadStatus.Close();
				loadStatus.Dispose();
				loadStatus = null;
			}

			return bpOk;
		}//**end loadDSX
		//******************************************************************
		//
		// Process the DS transfer log
		//
		//******************************************************************
		private bool ProcessLogFile(StreamWriter of, string fname)
		{
			// Reads one loader log and copies its SUCCESS! and FAILURE! lines into the report; the
			// last such line sets the result, and a log without "logout" fails whatever it says.
			// After a logout the source file named in the log may be deleted.
			bool rslt = true;
			bool bLogout = false;
			string s = "";
			string sourceFile = "";

			System.IO.StreamReader sr = new System.IO.StreamReader(fname, System.Text.Encoding.Unicode, true, 1024);
			string line;
			while ((line= sr.ReadLine()) != null)
			{
				// Takes a Unicode string, convert it to ascii and write it back out
				s = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(line));

				if (s.StartsWith("SUCCESS!"))
				{
					of.WriteLine("<li>" + s + "</li>");
					rslt = true;
				}
				if (s.StartsWith("FAILURE!"))
				{
					of.WriteLine("<li><b>" + s + "</b></li>");
					rslt = false;
				}
				if (s.StartsWith(">#Source File: "))
				{
					// 15 is the length of ">#Source File: ", so the rest of the line is the path.
					sourceFile = s.Substring(15);
					Console.WriteLine("strSourceFile=" + sourceFile);
				}
				// "logout" counts only when it appears after the first character of a line.
				if (s.IndexOf("logout") > 0)
				{
					bLogout = true;
				}
			}
			sr.Close();
			if (bLogout == false)
			{
				of.WriteLine("<li>Logout failed. Premature load failure.</li>");
				rslt = false;
			}
			else
			{
				of.WriteLine("<li>Logout success. All files processed.</li>");
				// Deleting the source needs both a logout and the template's delete setting; a
				// failed delete is written into the report.
				if (bDeleteFiles)
				{
					try
					{
						File.Delete(sourceFile);
						Console.WriteLine("delete " + sourceFile );
					}
					catch (Exception x)
					{
						System.Windows.Forms.MessageBox.Show(x.Message + "\n" + x.StackTrace, "Exception during ProcessLogFile", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
						Console.WriteLine("Error! Could not delete after successful load: " + sourceFile);
						of.WriteLine("Error! Could not delete after successful load: " + sourceFile);
					}
				}
			}

			return rslt;
		}//** end ProcessLogFile

		//******************************************************************
		//
		// Process DS transfer log
		//
		//******************************************************************
		private bool ProcessLogFile_original(string fname)
		{
			// Reads a single loader log like ProcessLogFile but writes a complete report of its
			// own, replacing any earlier report file, and deletes no source.
			bool rslt = true;
			bool bLogout = false;
			string s = "";

			// Delete target file if it exists
			if (File.Exists(strLogReportFilePath))
			{
				File.Delete(strLogReportFilePath);
			}

			// Create the load report that shows up after the load status.
			// If filenames are too long and relative path too great the file transfer
			// may exceed the Windows max path limits.  The default units are unicode.
			// DSaxess log files are created in wide format.
			System.IO.StreamWriter of = new System.IO.StreamWriter(strLogReportFilePath, false, System.Text.Encoding.ASCII);
			System.IO.StreamReader sr = new System.IO.StreamReader(fname, System.Text.Encoding.Unicode, true, 1024);

			of.WriteLine("<html>");
			of.WriteLine("<head><title>" + lblDirectory.Text.ToString() + "</title></head>");
			of.WriteLine("<body>");
			of.WriteLine("<H2>Load Report on " + DateTime.Now.ToString() + "</H2>");
			of.WriteLine("<H3>Errors Encountered</H3>");
			of.WriteLine("<ul>");

			string line;
			while ((line= sr.ReadLine()) != null)
			{
				// Takes a Unicode string, convert it to ascii and write it back out
				s = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(line));

				if (s.StartsWith("SUCCESS!"))
				{
					of.WriteLine("<li>" + s + "</li>");
					rslt = true;
				}
				if (s.StartsWith("FAILURE!"))
				{
					of.WriteLine("<li><b>" + s + "</b></li>");
					rslt = false;
				}
				if (s.IndexOf("logout") > 0)
				{
					bLogout = true;
				}
			}
			sr.Close();
			if (bLogout == false)
			{
				of.WriteLine("<li>Logout failed. Premature load failure.</li>");
				rslt = false;
			}
			else
			{
				of.WriteLine("<li>Logout success. All files processed.</li>");
			}
			of.WriteLine("</ul>");
			of.WriteLine("</body>");
			of.WriteLine("</html>");
			of.Close();

			return rslt;
		}//** end ProcessLogFile_original

		//******************************************************************
		//
		// Generating DS transfer file
		//
		//******************************************************************
		public int GenerateDSX()
		{
			// For each checked file writes one loader script: server settings and login,
			// navigation to the target collection through the template tree, a put or newversion
			// of the file, property setting through GetCustomProps, and a logout that writes the
			// script's log. Returns the number of scripts written.
			string currFileName = "";
			int iFileCnt = 0;
			string strTmpStr = "";
			int intMonth = 0;
			int intDay = 0;
			int intYear = 0;
			string strExpireYears = "";
			int recCount = 0;
			
			// Validate the checked list box data before attempting a load and expansion.
			if (listFiles.Items.Count == 0)
			{
				return recCount;
			}
			Cursor.Current = Cursors.WaitCursor;
			// Old scripts are removed first so loadDSX does not run them again.
			deleteDSX();

			frmTemplate fm = new frmTemplate(strTemplateFile);
			bool bCreateHierarchy = fm.pCreateHierarchy;
			bool bAllowVersions = fm.pAllowVersions;
			int iMaxVersions = fm.pMaxVersions;
			bool bRenameFiles = fm.pRenameFiles;

			// Delete files after a successful transfer
			bDeleteFiles = fm.pDeleteFiles;
			int iExpireYears = fm.pExpirationYears;

			// Pause between calls
			iDelay = fm.pLoadDelay;

			// Server specific attributes
			dsaxess_path = fm.pLoaderPath;
			strDEFAULTCOLLECTION = fm.pDefaultCol;
			// End of server specific attributes

			System.Windows.Forms.TreeView docHier = fm.getTree();
			iNodeCount = 0;
			for (int i=0;i<listFiles.Items.Count;i++)
			{
				iListFilesIndex = i;
				if (listFiles.CheckedItems.Contains(listFiles.Items[i]))
				{
					recCount += 1;
					// The root file produces a file for every file listed. Each dsx
					// file is secified to contain the file index in the filename to reduce file collisions.
					strDSXFilePath = Path.Combine(lblDirectory.Text, strDSXFile + "_" + iListFilesIndex.ToString() + ".dsx");
					if (File.Exists(strDSXFilePath))
					{
						File.Delete(strDSXFilePath);	//Remove old version
					}
					System.IO.StreamWriter of = new System.IO.StreamWriter(strDSXFilePath, false, System.Text.Encoding.ASCII);
					of.WriteLine("# DSX file written by DocuPage Pro (c) 2011 RalraVio, Inc.");
					// ProcessLogFile reads this line back from the log to find the file to delete.
					of.WriteLine("#Source File: " + lblDirectory.Text.ToString() + @"\" + listFiles.Items[i]);
					of.WriteLine("# " + lblDirectory.Text.ToString());
					of.WriteLine("setparam server " + fm.pServer.ToString());
					
					if (!fm.pProxy.Equals(""))
					{
						of.WriteLine("setparam proxy " + fm.pProxy.ToString());
					}
			
					if (!fm.pDomain.Equals(""))
					{
						of.WriteLine("setparam Domain " + fm.pDomain.ToString());
					}
			
					// Forces Overwrite files with existing names
					of.WriteLine("setparam extend_uploadclashprompt 0");
			
					of.WriteLine("login \"" + fm.pLogin.ToString() + "\" \"" + fm.pPassword.ToString() + "\"");

					// local or source directory
					of.WriteLine("lcd \"" + lblDirectory.Text.ToString() + "\"");
			
					// turns off windows dialog boxes in load process
					of.WriteLine("Errordlg off");
			
					// May be "temp\<name>" when a filename expression exists; the lcd above makes
					// it relative to the batch folder.
					currFileName = GetFileNameToLoadFromDB(iListFilesIndex);
					of.WriteLine("# " + currFileName.ToString());
					// Move to target collection  
					of.WriteLine("cd \"" + getNodeTitle(docHier.Nodes[0]) + "\"");
					
					// Keep track of the current collection to return to during property updates
					of.WriteLine("let CURCOL = \"" + getNodeTitle(docHier.Nodes[0]) + "\"");
			
					// Compile a list of all the collections to control switching during filename/cd.
					if (bCreateHierarchy)
					{
						strCURCOLID = iListFilesIndex.ToString() + "_" + iFileCnt.ToString();

						System.Console.WriteLine(docHier.Nodes[0].Text);
						WalkHierarchyTree(of, docHier.Nodes[0], true, iFileCnt);
					}
					else
					{
						System.Console.WriteLine(docHier.Nodes[0].Text);
						WalkHierarchyTree(of, docHier.Nodes[0], false, iFileCnt);
					}

					// The incoming file will be loaded in this directory
					of.WriteLine(":DefaultDir" + iListFilesIndex.ToString());
					// WalkHierarchyTree left in strFILELOADCOLLECTION the variable of the
					// collection to load into.
					of.WriteLine("cd %" + strFILELOADCOLLECTION + "%");
			
					// Incoming file name
					string tst1 = "";
					string tst2 = "";
					
					strTmpStr = Path.Combine(lblDirectory.Text, "temp");
					
					if (!Directory.Exists(strTmpStr))
						Directory.CreateDirectory(strTmpStr);

					// With renaming the file is copied into temp under its title plus the batch
					// extension, e.g. title "Inv 7" gives temp\Inv 7.tif, and a later file with
					// the same title goes to a randomly named subfolder of temp instead.
					if (bRenameFiles)
					{
						tst2 = GetMappedPropertyValueFromDB("title", iListFilesIndex);
						
						if (tst2.Equals(""))
						{
							tst1 = currFileName;
						}
						else
						{
							tst1 = Path.Combine(strTmpStr, tst2 + strFileListExtension);
							if (System.IO.File.Exists(tst1))
							{
								tst1 = Path.Combine(strTmpStr, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()), tst2 + strFileListExtension);
								Directory.CreateDirectory(Path.GetDirectoryName(tst1));
							}
							try
							{
								File.Copy(lblDirectory.Text.ToString() + "\\" + currFileName.ToString(), tst1, true);
							}
							catch (Exception)
							{
								// The script is closed before the error goes on, so it is not left open.
								of.Close();
								throw;
							}
						}
					}
					else
					{
						// Without renaming, the title is still used below to find an existing
						// document to version.
						tst2 = GetMappedPropertyValueFromDB("title", iListFilesIndex);
						if (tst2.Equals(""))
							tst2 = currFileName;

						tst1 = currFileName;
					}	

					// The script walks the current collection's items, reads each file's
					// properties, and versions the first whose title equals the incoming title;
					// with no match it puts the file as new.
					if (bAllowVersions)
					{
						of.WriteLine(":VersionLoad" + iListFilesIndex.ToString());
						// Files can only be versioned against files already present in collection
						of.WriteLine("dir");
						// Initialize the limit counter
						of.WriteLine("let ItemNum=1");
						// Iterate through the collection to look for a file collision. 
						of.WriteLine(":Level" + strCURCOLID + "VStartLoop");
						// Check limit
						of.WriteLine("if %ItemNum% > %DSItemCount% then");
						// No more objects to check. Branch to load as new object
						of.WriteLine("goto Level" + strCURCOLID + "VNotFound");
						// Filter out any objects that are not files
						of.WriteLine("if %DSItem-%ItemNum%% doesnotcontain File then");
						// Branch to increment the counter and check again.
						of.WriteLine("goto Level" + strCURCOLID + "VBumpIndex");
						// Get the properties of the current object to compare to the incoming title
						of.WriteLine("getprops %DSItem-%ItemNum%%");
						// Compare the title of the current object to the incoming title
						of.WriteLine("if \"%title%\" = \"" + @tst2 + "\" then");
						// Branch to version file if there is a match
						of.WriteLine("goto Level" + strCURCOLID + "VFound");
						// Increment the counter
						of.WriteLine(":Level" + strCURCOLID + "VBumpIndex");
						// Assign store object to variable
						of.WriteLine("let ItemNum=ItemNum+1");
						// Branch to check next object
						of.WriteLine("goto Level" + strCURCOLID + "VStartLoop");
						// Load the file as new
						of.WriteLine(":Level" + strCURCOLID + "VNotFound");
						// Branch to new file load process
						of.WriteLine(":NoVersionLoad" + iListFilesIndex.ToString());
						// Put file into current collection
						of.WriteLine("put \"" + tst1 + "\"");
						// Assign store object to variable
						of.WriteLine("let ItemHandle = \"file-%DSHandle%\"");
						// Jump to end of check filename
						of.WriteLine("goto Level" + strCURCOLID + "VFoundEnd");
						// Version exisiting file
						// Jump label for files found to version
						of.WriteLine(":Level" + strCURCOLID + "VFound");
						// Store off the found handle
						of.WriteLine("let ItemHandle = \"%DSItem-%ItemNum%%\"");
						// Version against found file
						of.WriteLine("newversion \"" + tst1 + "\" \"%ItemHandle%\"");
						of.WriteLine(":Level" + strCURCOLID + "VFoundEnd");
					}
					else
					{
						of.WriteLine(":NoVersionLoad" + iListFilesIndex.ToString());
						// Put the file into current collection
						of.WriteLine("put \"" + tst1 + "\"");
						// Assign store object to variable
						of.WriteLine("let ItemHandle = \"file-%DSHandle%\"");
					}
			
					// Exit, not found, check status
					of.WriteLine("if %DSStatus% = 0 then");
					// DSStatus 0 after the put or newversion goes on to set properties; anything
					// else echoes a FAILURE! line that ProcessLogFile counts.
					of.WriteLine("goto setprops" + iListFilesIndex.ToString());
					// Put failed for some reason
					of.WriteLine("echo \"FAILURE! Could Not load " + tst1 + "\"" );
					of.WriteLine("goto log" + iListFilesIndex.ToString());
			
					// Get Custom Properties, 
					of.WriteLine(":setprops" + iListFilesIndex.ToString());
					GetCustomProps(of, iListFilesIndex, bRenameFiles);
					// The expiration keeps today's month and day and moves the year on, written
					// year/month/day without zero padding, so month 3, day 5 and 7 years give
					// "<year+7>/3/5".
					if (iExpireYears > 0)
					{
						intMonth = System.Convert.ToInt32(System.DateTime.Now.Month);
						intDay = System.Convert.ToInt32(System.DateTime.Now.Day);
						intYear = System.Convert.ToInt32(System.DateTime.Now.Year) + iExpireYears;
						strExpireYears = intYear.ToString() + "/" + intMonth.ToString() + "/" + intDay.ToString();
						of.WriteLine("setprops \"%ItemHandle%\" \"expiration_date=" + strExpireYears + "\"");
					}
					if (iMaxVersions > 0)
					{
						of.WriteLine("setprops \"%ItemHandle%\" \"max_versions=" + iMaxVersions + "\"");
					}
					of.WriteLine("echo SUCCESS! Loaded " + tst1);
			
					// Exit DSaxess App
					of.WriteLine(":log" + iListFilesIndex.ToString());
					of.WriteLine(":log");
					of.WriteLine("logout");
					// The log goes next to the script as "<script>.log", the name loadDSX passes
					// to ProcessLogFile.
					of.WriteLine("writelog \"" + strDSXFilePath + ".log\"");
					of.WriteLine("exit");
					
			
					of.Close();
					of = null;
				}
			}
			
			fm.Dispose();
			fm = null;
			Cursor.Current = Cursors.Default;
			return recCount;
		}//**end GenerateDSX

		//******************************************************************
		//
		// Generating the intake packages for Content Intake Manager.
		//
		//******************************************************************
		public List<string> GenerateCIM()
		{
			// Builds zip intake packages for the checked files and returns their paths, or null
			// when the list is empty; each file is copied into a working folder and an entry with
			// its title, collection path and properties is added to the current package.
			string currFileName = "";
			string dest = "";
			string tst2 = "";
			int recCount = 0;

			// Validate the checked list box data before attempting a load and expansion.
			if (listFiles.Items.Count == 0)
			{
				return null;
			}
			Cursor.Current = Cursors.WaitCursor;
			frmTemplate fm = new frmTemplate(strTemplateFile);
			int iMaxVersions = fm.pMaxVersions;
			bool bRenameFiles = fm.pRenameFiles;

			// Delete files after a successful transfer
			bDeleteFiles = fm.pDeleteFiles;
			int iExpireYears = fm.pExpirationYears;

			// Create a private working folder for the files of this batch.
			string tmpDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalraVio", "DocuPagePro", Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
			if (Directory.Exists(tmpDir))
				Directory.Delete(tmpDir, true);
			Directory.CreateDirectory(tmpDir);

			string backupStartDir = Environment.CurrentDirectory;
			// The working folder is the current directory during the build, and the previous one
			// is restored at the end.
			Directory.SetCurrentDirectory(tmpDir);

			ContentIntake ci = null;

			// Find the file name node.
			TreeNode rootNode = frmTemplate.FindNodeByTitle(fm.getTree().Nodes[0], "<FileName>", true);

			List<string> pendingFiles = new List<string>(listFiles.CheckedIndices.Count);
			List<string> paths = new List<string>();
			foreach (int i in this.listFiles.CheckedIndices)
			{
				recCount += 1;
				iListFilesIndex = i;
				currFileName = GetFileNameToLoadFromDB(i);
				
				// Build out the metadata path.
				// Get current title with breadcrumbs for tree path
				StringBuilder path = new StringBuilder(200);
				// The entry's path joins the titles of the <FileName> node's ancestors, skipping
				// <Root>, with "/"; Clients > <custno> > <FileName> with custno 42 gives
				// "Clients/42".
				for (TreeNode t = rootNode.Parent; t != null; t = t.Parent)
				{
					if (!t.Text.Contains("<Root>"))
					{
						if (path.Length > 0)
							path.Insert(0, "/");
						path.Insert(0, getNodeTitle(t));						
					}
				}
				tst2 = GetMappedPropertyValueFromDB("title", iListFilesIndex);

				// The file keeps its name unless renaming is on and it has a title, in which case
				// it becomes the title plus the batch extension.
				dest = Path.Combine(tmpDir, Path.GetFileName(currFileName));
				if (tst2.Length > 0)
				{
					if (bRenameFiles)
					{
						dest = Path.Combine(tmpDir, tst2) + strFileListExtension;
					}
				}
				else
					tst2 = currFileName;

				// Check for name collision in the working directory before copying the file there. Flush if necessary.
				if (pendingFiles.Contains(dest))
				{  // Files must be unique after rename
					// A second file with the same working name commits the current package,
					// deletes its working files and starts a new package, so two files titled
					// "Inv" end up in two packages.
					ci.commit(); ci = null;
					foreach (var pendingFile in pendingFiles)
					{
						File.Delete(pendingFile);
					}
					pendingFiles.Clear();
				}
				// currFileName may point into the batch folder's temp subfolder when a filename
				// expression exists.
				File.Copy(Path.Combine(lblDirectory.Text, currFileName), dest, true);
				pendingFiles.Add(dest);

				// Start a new package beside the working folder
				if (ci == null)
				{
					// Packages are named after the template plus Environment.TickCount and the
					// package's number, as two packages can start within one tick, e.g.
					// "Invoices_123456_0.zip".
					var zipPath = Path.Combine(
					   Path.GetDirectoryName(tmpDir),
					   Path.GetFileNameWithoutExtension(strTemplateFile) + "_" + Environment.TickCount.ToString() + "_" + paths.Count.ToString() + ".zip");
					ci = new ContentIntake(zipPath);
					paths.Add(zipPath);

					ci.begin(Environment.UserName, "support@vendor.example", "555-0100");
				}

				// Create a new entry into the zip
				ci.startEntry(Path.GetFileName(dest), tst2, path.ToString());

				// Template-wide attributes are added before the file's own properties.
				if (iMaxVersions > 0)
					ci.addAttribute("max_versions", iMaxVersions);

				if (iExpireYears > 0)
					ci.addAttribute("expiration_date", DateTime.Now.AddYears(iExpireYears));

				// Get file level metadata properties
				GetCustomProps(ci, iListFilesIndex, bRenameFiles);

				ci.endEntry();
			}
				
			// The last package is committed and its working files deleted; the zip files stay for
			// sendViaCIM to copy.
			ci.commit();

			foreach (var pendingFile in pendingFiles)
			{
				File.Delete(pendingFile);
			}

			fm.Dispose();
			fm = null;
			Directory.SetCurrentDirectory(backupStartDir);
			Cursor.Current = Cursors.Default;
			return paths;
		}//**end GenerateCIM



		//******************************************************************
		//
		// Gets the property values from the ODBC data and writes them to the emitter.
		//
		//******************************************************************
		public void GetCustomProps(Object emitter, int fIndex, bool bRenameFiles)
		{
			// Emits the included, non-filename properties of the file at fIndex either as setprops
			// lines of a loader script or as attributes of an intake package, chosen by the
			// emitter's runtime type; expression properties send their expanded value.
			OdbcCommand cmd1 = null;
			string strSQL1 = "";
			string fValue;
			string fDocushareProp;
			int txtDocId = -1;

			// Needs a selected list item, as GetDocIdFromDB is called with false.
			txtDocId = GetDocIdFromDB(fIndex, false);

			if (txtDocId < 0)
			{
				return;
			}
			
			cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			cmd1.CommandType = CommandType.Text;
			strSQL1 = "SELECT [Mapped Properties to Load].Docushare_Property, [Mapped Properties to Load].IsExpression, " +
				"[Mapped Properties to Load].ExpressionExpanded, " +
				"[Mapped Properties to Load].Property_Value, [Mapped Properties to Load].[DataType] " +
				"FROM [Mapped Properties to Load] " +
				"WHERE ((([Mapped Properties to Load].DocId)=" + txtDocId.ToString() +
				") AND (([Mapped Properties to Load].Include)<>0) " +
				"AND (([Mapped Properties to Load].Docushare_Property)<>'filename'));";
			cmd1.CommandText = strSQL1;

			int intMonth;
			int intDay;
			int intYear;
			int intHour;
			int intMin;
			int intSec;
			string strDateStr;
			int rtnId;
			OdbcDataReader dr1 = cmd1.ExecuteReader();
			if (dr1.HasRows)
			{
				while (dr1.Read())
				{
					rtnId = -1;
					fDocushareProp = dr1.GetString(0).ToString();
					// rtnId holds IsExpression; 0 picks the typed value.
					rtnId = dr1.GetInt16(1);
					try
					{
						if (rtnId == 0)
						{
							fValue = dr1.GetString(3).ToString();
						}
						else
						{
							fValue = dr1.GetString(2).ToString();
						}
					}
					catch (Exception)
					{
						// A null value is reported and sent as empty.
						fValue = "";
						System.Windows.Forms.MessageBox.Show(this, "Found data error for property: " + fDocushareProp + " (Expression)", "DocuPagePro");
					}
					string dataType = dr1.GetString(4).ToString();
					// Date values keep the typed date and take the time from now, so year Y, month
					// 3, day 5 at 14:07:09 becomes "Y-3-5T14:07:09Z"; only the time parts are
					// zero-padded.
					if (dataType.Equals("Date"))
					{
						try
						{
							intMonth = System.Convert.ToDateTime(fValue).Month;
							intDay = System.Convert.ToDateTime(fValue).Day;
							intYear = System.Convert.ToDateTime(fValue).Year;

							strDateStr = intYear.ToString() + "-" + intMonth.ToString() + "-" + intDay.ToString();
							
							intHour = System.DateTime.Now.Hour;
							intMin = System.DateTime.Now.Minute;
							intSec = System.DateTime.Now.Second;
							strDateStr = strDateStr + "T";
							if (intHour.ToString().Length == 1)
							{
								strDateStr = strDateStr + "0" + intHour.ToString() + ":";
							}
							else
							{
								strDateStr = strDateStr + intHour.ToString() + ":";
							}
							if (intMin.ToString().Length == 1)
							{
								strDateStr = strDateStr + "0" + intMin.ToString() + ":";
							}
							else
							{
								strDateStr = strDateStr + intMin.ToString() + ":";
							}
							if (intSec.ToString().Length == 1)
							{
								strDateStr = strDateStr + "0" + intSec.ToString() + "Z";
							}
							else
							{
								strDateStr = strDateStr + intSec.ToString() + "Z";
							}
							// Double quotes become &#34; so they cannot end the quoted setprops
							// argument.
							switch (emitter.GetType().ToString())
							{
								case "System.IO.StreamWriter":
									StreamWriter of = (StreamWriter)emitter;
									// DSX loader script
									of.WriteLine("setprops \"%ItemHandle%\" \"" + fDocushareProp + "=" + strDateStr.Replace(@"""", "&#34;") + "\"");
									break;
								// Content Intake version
								case "DocuPagePro.ContentIntake":
									var ci = (ContentIntake)emitter;
									ci.addAttribute(fDocushareProp, (strDateStr.Replace(@"""", "&#34;")));
									break;
								default:
									System.Windows.Forms.MessageBox.Show(this, "Unrecognized emitter type: " + emitter.GetType().ToString(), "DocuPagePro");
									break;
							}
						}
						catch (Exception)
						{
							// An unparsable date is reported and the property is skipped.
							System.Windows.Forms.MessageBox.Show(this, "Error found in property: " + fDocushareProp + ". Could not convert to Date format. Please review entered data.", "DocuPagePro");
						}
					}
					else
					{
						switch (emitter.GetType().ToString())
						{
							case "System.IO.StreamWriter":
								StreamWriter of = (StreamWriter)emitter;
								// DSX loader script
								of.WriteLine("setprops \"%ItemHandle%\" \"" + fDocushareProp + "=" + fValue.Replace(@"""", "&#34;") + "\"");
								break;
							// Content Intake version
							case "DocuPagePro.ContentIntake":
								var ci = (ContentIntake)emitter;
								ci.addAttribute(fDocushareProp, (fValue.Replace(@"""", "&#34;")));
								break;
							default:
								System.Windows.Forms.MessageBox.Show(this, "Unrecognized emitter type: " + emitter.GetType().ToString(), "DocuPagePro");
								break;
						}
					}
				}
			}
			dr1.Close();
			dr1 = null;
			cmd1.Dispose();
			cmd1 = null;

		}//**end GetCustomProps

		//******************************************************************
		//
		// Walk the path hierarchy built in the top treeview and write the
		// collection navigation for the file to the DSX file.
		//
		//******************************************************************
		public void WalkHierarchyTree(System.IO.StreamWriter sw, System.Windows.Forms.TreeNode tn, bool bCreate, int level)
		{
			// For each child of tn, writes script that finds the collection with the child's title
			// in the current collection, creating it when bCreate is true and otherwise falling
			// back to the default collection, stores its handle in a COL variable and recurses;
			// after each child the script returns to the level's CURLEVEL collection.
			string s = "";

			System.Windows.Forms.TreeNodeCollection nodes = tn.Nodes;
			if (nodes.Count > 0)
			{
				this.strCURCOLID = iListFilesIndex.ToString() + "_" + level.ToString() + "_" + iNodeCount.ToString();

				// The top level records the root's title, deeper levels the current collection
				// handle, as the place to return to.
				if (level == 0)
				{
					sw.WriteLine("let CURLEVEL" + iListFilesIndex.ToString() + "_" + System.Convert.ToString(level) + "=\"" + getNodeTitle(tn) + "\"");
				}
				else
				{
					sw.WriteLine("let CURLEVEL" + iListFilesIndex.ToString() + "_" + System.Convert.ToString(level) + "=\"%CURCOL%\"");
				}

				foreach (System.Windows.Forms.TreeNode tn1 in nodes)
				{
					iNodeCount += 1;
					this.strCURCOLID = iListFilesIndex.ToString() + "_" + level.ToString() + "_" + iNodeCount.ToString();

					System.Console.WriteLine(tn1.Text.ToString());
					
					// Check for Default Collections
					if (tn1.Text.IndexOf("<Default>") > 0)
					{
						//Record the default collection for use during DSX filename transfer.
						s = tn1.Text.ToString();
					}
					else
					{
						s = getNodeTitle(tn1).Replace(" <Default>", "");
					}
					// <FileName> marks where the file goes: the COL variable of the node visited
					// just before it. A node still holding <Default> matches neither branch and
					// writes no navigation; only its children are walked.
					if (s.ToLower().Equals("<filename>"))
					{
						strFILELOADCOLLECTION = "COL" + System.Convert.ToString(iNodeCount - 1);
						if (bCreate)
						{
							sw.WriteLine("let COL" + iNodeCount.ToString() + " = \"%CURCOL%\"");
							sw.WriteLine("cd %COL" + iNodeCount.ToString() + "%");
						}
						WalkHierarchyTree(sw, tn1, bCreate, level);
						sw.WriteLine("cd %CURLEVEL" + iListFilesIndex.ToString() + "_" + System.Convert.ToString(level) + "%");
					}
					else if (s.IndexOf("<Default>") <= 0)
					{
						// Non-filename level
						//Determine if the collection title is numberic only
						bool isAllNumeric = true;
						for (int i = 0; i < s.Length && isAllNumeric == true; i++)
						{
							char c = s[i];
							if (!Char.IsDigit(c))
								isAllNumeric = false;
						}
						
						// A numeric title is passed to dir; any other title lists the whole
						// collection.
						if (isAllNumeric)
							sw.WriteLine("dir \"" + s + "\"");
						else
							sw.WriteLine("dir");

						// Initialize the limit counter
						sw.WriteLine("let ItemNum=1");
						// Iterate through the collection to look for a file collision. 
						sw.WriteLine(":Level" + strCURCOLID + "StartLoop");
						// Check limit
						sw.WriteLine("if %ItemNum% > %DSItemCount% then");
						// No more objects to check. Branch to load as new object
						sw.WriteLine("goto Level" + strCURCOLID + "MakeDir");
						// Filter out any objects that are not files
						sw.WriteLine("if %DSItem-%ItemNum%% doesnotcontain Collection then");
						// Branch to increment the counter and check again.
						sw.WriteLine("goto Level" + strCURCOLID + "BumpIndex");
						// Get the properties of the current object to compare to the incoming title
						sw.WriteLine("getprops %DSItem-%ItemNum%%");
						// Compare the title of the current object to the incoming title
						sw.WriteLine("if \"%title%\" = \"" + s + "\" then");
						// Branch to version file if there is a match
						sw.WriteLine("goto Level" + strCURCOLID + "CollectionCD");
						// Increment the counter
						sw.WriteLine("" + (":Level" + strCURCOLID + "BumpIndex"));
						// Assign store object to variable
						sw.WriteLine("let ItemNum=ItemNum+1");
						// Branch to check next object
						sw.WriteLine("goto Level" + strCURCOLID + "StartLoop");
						// No match to collection found, or no collections, create it.
						sw.WriteLine(":Level" + strCURCOLID + "MakeDir");
						if (bCreate)
						{
							// Create a new collection
							sw.WriteLine("mkdir \"" + s + "\"");
							// Assign new collection handfle
							sw.WriteLine("let CURCOL = \"Collection-%DSHandle%\"");
							sw.WriteLine("let COL" + iNodeCount.ToString() + " = \"%CURCOL%\"");
							// Move to the new collection
							sw.WriteLine("cd %COL" + iNodeCount.ToString() + "%");
						}
						else
						{
							// Without creation, a missing collection sends the file to the default
							// collection and jumps straight to the plain put, skipping versioning.
							sw.WriteLine("echo \"WARNING! Could Not find " + s + " collection\". Loading to Default collection" );
							sw.WriteLine("cd " + strDEFAULTCOLLECTION);
							sw.WriteLine("goto NoVersionLoad" + iListFilesIndex.ToString());
						}
						sw.WriteLine("goto Level" + strCURCOLID + "CollectionEnd");
						// found the match, cd to it
						sw.WriteLine("" + (":Level" + strCURCOLID + "CollectionCD"));
						// Assign new collection handfle
						sw.WriteLine("let CURCOL = \"%DSItem-%ItemNum%%\"");
						// Move to the collection
						sw.WriteLine("let COL" + iNodeCount.ToString() + " = \"%CURCOL%\"");
						sw.WriteLine("cd %COL" + iNodeCount.ToString() + "%");
						sw.WriteLine(":Level" + strCURCOLID + "CollectionEnd");
					}
					WalkHierarchyTree(sw, tn1, bCreate, level + 1);
					sw.WriteLine("cd %CURLEVEL" + iListFilesIndex.ToString() + "_" + System.Convert.ToString(level) + "%");
				}
			}
		}//**end WalkHierarchyTree

		//******************************************************************
		//
		// Gets the title from the current directory node.
		//
		//******************************************************************
		private string getNodeTitle(System.Windows.Forms.TreeNode tn)
		{
			// Turns a tree node into a collection title: <Root> and <Default> nodes give the text
			// inside their parentheses, <SubCol> the first letter of a property value, "<name>" a
			// property value, <FileName> itself, and any other text as written; property lookups
			// use the file at iListFilesIndex.
			string strRslt = "";
			string strText = "";
			int iDefColPos = 0;
			if (tn.Text.IndexOf("<Root>") > 0)
			{
				// "Name (c42) <Root>" becomes "Name (c42)" and then "c42".
				strText = tn.Text.Replace(" <Root>", "");
				iDefColPos = strText.IndexOf(" (c");
				strText.Substring(0, iDefColPos);
				strRslt = strText.Substring(iDefColPos + 2, strText.Length - iDefColPos - 3);
				strText = strRslt;
			}
			else if (tn.Text.IndexOf("<Default>") > 0)
			{
				if (tn.Text.IndexOf("<Default>") > 0)
				{
					strText = tn.Text.Replace(" <Default>", "");
					iDefColPos = strText.IndexOf(" (c");
					strText.Substring(0, iDefColPos);
					strRslt = strText.Substring(iDefColPos + 2, strText.Length - iDefColPos - 3);
					strText = strRslt;
				}
			}
			else if (tn.Text.IndexOf("<SubCol>") > 0)
			{
				strText = tn.Text.Replace(" <SubCol>", "");
				strSQL = "SELECT [Mapped Properties to Load].Property_Value ";
				strSQL += "FROM [Mapped Properties to Load] ";
				strSQL += "WHERE ((([Mapped Properties to Load].FileName)='";
				strSQL += fSQL(listFiles.Items[iListFilesIndex].ToString()) + "') AND ";
				strSQL += "(([Mapped Properties to Load].Docushare_Property)='" + fSQL(strText) + "'));";
				try
				{
					cmd.CommandText = strSQL;
					strText = cmd.ExecuteScalar().ToString().Trim();
					// A property value "Apple" gives "A"; an empty value makes Substring throw and
					// the title empty.
					strText = strText.Substring(0, 1);
				}
				catch (Exception ex)
				{
					strText = "";
					System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during getNodeTitle", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

				}	
			}
			else if (tn.Text.Trim().Equals("<FileName>"))
			{
                strText = tn.Text.Trim();
			}
			else if (tn.Text.Substring(0, 1).Equals("<"))
			{
				// "<custno>" looks up custno, the typed value first and then the expanded
				// expression.
				strText = tn.Text.Substring(1, (tn.Text.Length - 2));
				strSQL = "SELECT [Mapped Properties to Load].Property_Value ";
				strSQL += "FROM [Mapped Properties to Load] ";
				strSQL += "WHERE ((([Mapped Properties to Load].FileName)='";
				strSQL += fSQL(listFiles.Items[iListFilesIndex].ToString()) + "') AND ";
				strSQL += "(([Mapped Properties to Load].Docushare_Property)='" + fSQL(strText) + "'));";
				cmd.CommandText = strSQL;
				try
				{
					strText = cmd.ExecuteScalar().ToString().Trim();
				}
				catch (Exception ex)
				{
					strText = "";
					System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during getNodeTitle", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

				}

				if (strText == "")
				{
					strText = tn.Text.Substring(1, (tn.Text.Length - 2));
					strSQL = "SELECT [Mapped Properties to Load].ExpressionExpanded ";
					strSQL += "FROM [Mapped Properties to Load] ";
					strSQL += "WHERE ((([Mapped Properties to Load].FileName)='";
					strSQL += fSQL(listFiles.Items[iListFilesIndex].ToString()) + "') AND ";
					strSQL += "(([Mapped Properties to Load].Docushare_Property)='" + fSQL(strText) + "'));";
					cmd.CommandText = strSQL;
					try
					{
						strText = cmd.ExecuteScalar().ToString().Trim();
					}
					catch (Exception ex)
					{
						strText = "";
						System.Windows.Forms.MessageBox.Show(ex.Message + "\n" + ex.StackTrace, "Exception during getNodeTitle", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					}
				}
			}
			else
			{
				strText = tn.Text.Trim();
			}
			return strText;
		}//** end getNodeTitle

		//******************************************************************
		//
		// Event handler for the listFiles onItemCheck event
		//
		//******************************************************************
		private void listFiles_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// Stores the new check state as -1 or 0 in [Batch Data] as it changes; does nothing
			// when the DocId lookup finds no row or nothing is selected.
			string sql = "";
			OdbcCommand cmd1 = null;
			int txtDocId = -1;

			txtDocId = GetDocIdFromDB(listFiles.SelectedIndex, false);
			if (txtDocId < 0)
			{
				return;
			}


			cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			cmd1.CommandType = CommandType.Text;
			
			if (e.NewValue == CheckState.Checked)
			{
				sql = "update [Batch Data] set isChecked=-1 where DocId=" + txtDocId.ToString() + ";";
			}
			else if (e.NewValue == CheckState.Unchecked)
			{
				sql = "update [Batch Data] set isChecked=0 where DocId=" + txtDocId.ToString() + ";";
			}
			cmd1.CommandText = sql;
			cmd1.ExecuteNonQuery();
			cmd1 = null;
		}//** end listFiles_ItemCheck
		//******************************************************************
		//
		// Fix embedded SQL quotes
		//
		//******************************************************************
		public string fSQL(string instr)
		{
			// "it's" becomes "it''s" for a single-quoted SQL literal.
			return instr.Replace("'", @"''");
		}//** end fSQL
		//******************************************************************
		//
		// Clear out temporary files and database
		//
		//******************************************************************
		private void menuUtilClear_Click(object sender, System.EventArgs e)
		{
			// Empties all four batch tables after confirmation, and only while no template is
			// open.
			OdbcCommand cmd1 = null;
			string strCaption = "Clear Batch";
			if (!this.txtTemplateName.Text.Trim().ToString().Equals(""))
			{
				System.Windows.Forms.MessageBox.Show(this, "Current template must be closed to clear out batch job", strCaption ,System.Windows.Forms.MessageBoxButtons.OK);
				return;
			}

			cmd1 = new OdbcCommand();
			cmd1.Connection = con;
			cmd1.CommandType = CommandType.Text;

			string strSQL = "";

			DialogResult msgRslt = System.Windows.Forms.MessageBox.Show(this, "Clear current batch job? Delete files and metadata?", strCaption,  MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (msgRslt == DialogResult.Yes)
			{
				try
				{
					strSQL = "delete from [Batch Data];";
					cmd1.CommandText = strSQL;
					cmd1.ExecuteNonQuery();
					strSQL = "delete from [Mapped Fields]";
					cmd1.CommandText = strSQL;
					cmd1.ExecuteNonQuery();
					strSQL = "delete from [File Property Data]";
					cmd1.CommandText = strSQL;
					cmd1.ExecuteNonQuery();
					strSQL = "delete from [Mapped Properties to Load]";
					cmd1.CommandText = strSQL;
					cmd1.ExecuteNonQuery();
				}
				catch(Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(this, ex.Message ,strCaption, System.Windows.Forms.MessageBoxButtons.OK);
				}
				finally
				{
					cmd1.Dispose();
					cmd1 = null;
				}
			}
		}//** end menuUtilClear_Click
		//******************************************************************
		//
		// Save the current record on closing
		//
		//******************************************************************
		private void frmMain_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Saves the shown file's values on closing when the list has files.
			if (listFiles.Items.Count > 0)
			{
				SaveRecord();
			}
		}

		//******************************************************************
		//
		// Determine the method for sending data to Docushare based upon the template configuration
		//
		//******************************************************************
      private void cmdSend_Click(object sender, System.EventArgs e)
		{
			// Scripted upload wins when both flags are set; with neither set nothing is sent.
			if (this.isScriptedUpload)
			{
				sendViaDSX();
			}
			else if (this.isCIMUpload)
			{
				sendViaCIM();
			}
		}

		#endregion
	}
}
