/*
 * Edits one template file, which is an XML-serialised DataSet with three tables: Settings (a
 * single row of named options), Properties (one row per document property) and Hierarchy (Id,
 * Parent and Text rows of a collection tree). The constructor loads the file into a freshly built
 * schema and copies it into the settings controls, into the property grid, which is bound directly
 * to the Properties table, and into the tree view. Save copies the controls and the tree back into
 * the tables, writes the file with its schema and accepts the changes; Cancel rejects everything
 * changed since the last accept. Callers read the result through the p-prefixed properties,
 * getDataTable and getTree, all of which read the DataSet rather than the controls.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Data;

namespace DocuPagePro
{

	public class frmTemplate : System.Windows.Forms.Form
	{
		#region Control Definition
		private System.Windows.Forms.TabControl tabTemplate;
		private System.Windows.Forms.TabPage tabSettings;
		private System.Windows.Forms.TabPage tabProperties;
		private System.Windows.Forms.TabPage tabHierarchy;
		private System.Windows.Forms.GroupBox grpFiles;
		private System.Windows.Forms.GroupBox grpUpload;
		private System.Windows.Forms.GroupBox grpServer;
		private System.Windows.Forms.TextBox txtDefaultPath;
		private System.Windows.Forms.TextBox txtFilenameExtension;
		private System.Windows.Forms.NumericUpDown numLoadDelay;
		private System.Windows.Forms.CheckBox chkSelectText;
		private System.Windows.Forms.CheckBox chkShowReport;
		private System.Windows.Forms.CheckBox chkRenameFiles;
		private System.Windows.Forms.CheckBox chkDeleteFiles;
		private System.Windows.Forms.RadioButton rbScripted;
		private System.Windows.Forms.RadioButton rbIntake;
		private System.Windows.Forms.TextBox txtIntakeFolder;
		private System.Windows.Forms.TextBox txtLoaderPath;
		private System.Windows.Forms.TextBox txtDefaultCol;
		private System.Windows.Forms.CheckBox chkCreateHierarchy;
		private System.Windows.Forms.CheckBox chkAllowVersions;
		private System.Windows.Forms.NumericUpDown numMaxVersions;
		private System.Windows.Forms.NumericUpDown numExpirationYears;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.TextBox txtProxy;
		private System.Windows.Forms.TextBox txtDomain;
		private System.Windows.Forms.TextBox txtLogin;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.DataGridView dgvProperties;
		private System.Windows.Forms.Button cmdAddProperty;
		private System.Windows.Forms.Button cmdRemoveProperty;
		private System.Windows.Forms.TreeView tvHierarchy;
		private System.Windows.Forms.Button cmdAddNode;
		private System.Windows.Forms.Button cmdRenameNode;
		private System.Windows.Forms.Button cmdRemoveNode;
		private System.Windows.Forms.Button cmdSave;
		private System.Windows.Forms.Button cmdCancel;
		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The loaded template. Kept out of components so the settings and the property
		/// table can still be read after the form is disposed.
		/// </summary>
		private DataSet dsTemplate;
		/// <summary>
		/// Stays "" when the constructor gets null; LoadTemplate then skips the file read, and the
		/// form starts from the empty template.
		/// </summary>
		private string strTemplatePath = "";

		private const string SETTINGS_TABLE = "Settings";
		private const string PROPERTIES_TABLE = "Properties";
		private const string HIERARCHY_TABLE = "Hierarchy";
		/// <summary>
		/// Text of the top node that LoadTemplate makes for an empty Hierarchy table, and that
		/// cmdAddNode makes when the tree has no nodes.
		/// </summary>
		private const string NEW_ROOT_TEXT = "Root (collection-1) <Root>";
		private const string NEW_NODE_TEXT = "New Collection";
		/// <summary>
		/// Items of the Type column; BindPropertyGrid adds any other type it finds in the loaded
		/// rows, so such values still have a matching item.
		/// </summary>
		private static readonly string[] DATA_TYPES = new string[] {"String", "Integer", "Float", "Date", "Time", "DateTime", "List"};

		public frmTemplate(string templatePath)
		{
			// Required designer support
			InitializeComponent();
			// Null is replaced by "" so that the Equals call in LoadTemplate has a string to work
			// on.
			strTemplatePath = (templatePath == null) ? "" : templatePath;
			this.Text = "Template - " + Path.GetFileName(strTemplatePath);
			// LoadTemplate must run before FillControls, which reads the Settings row and the
			// other tables that LoadTemplate creates.
			LoadTemplate();
			FillControls();
		}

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
			this.tabTemplate = new System.Windows.Forms.TabControl();
			this.tabSettings = new System.Windows.Forms.TabPage();
			this.tabProperties = new System.Windows.Forms.TabPage();
			this.tabHierarchy = new System.Windows.Forms.TabPage();
			this.grpFiles = new System.Windows.Forms.GroupBox();
			this.grpUpload = new System.Windows.Forms.GroupBox();
			this.grpServer = new System.Windows.Forms.GroupBox();
			this.txtDefaultPath = new System.Windows.Forms.TextBox();
			this.txtFilenameExtension = new System.Windows.Forms.TextBox();
			this.numLoadDelay = new System.Windows.Forms.NumericUpDown();
			this.chkSelectText = new System.Windows.Forms.CheckBox();
			this.chkShowReport = new System.Windows.Forms.CheckBox();
			this.chkRenameFiles = new System.Windows.Forms.CheckBox();
			this.chkDeleteFiles = new System.Windows.Forms.CheckBox();
			this.rbScripted = new System.Windows.Forms.RadioButton();
			this.rbIntake = new System.Windows.Forms.RadioButton();
			this.txtIntakeFolder = new System.Windows.Forms.TextBox();
			this.txtLoaderPath = new System.Windows.Forms.TextBox();
			this.txtDefaultCol = new System.Windows.Forms.TextBox();
			this.chkCreateHierarchy = new System.Windows.Forms.CheckBox();
			this.chkAllowVersions = new System.Windows.Forms.CheckBox();
			this.numMaxVersions = new System.Windows.Forms.NumericUpDown();
			this.numExpirationYears = new System.Windows.Forms.NumericUpDown();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.txtProxy = new System.Windows.Forms.TextBox();
			this.txtDomain = new System.Windows.Forms.TextBox();
			this.txtLogin = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.dgvProperties = new System.Windows.Forms.DataGridView();
			this.cmdAddProperty = new System.Windows.Forms.Button();
			this.cmdRemoveProperty = new System.Windows.Forms.Button();
			this.tvHierarchy = new System.Windows.Forms.TreeView();
			this.cmdAddNode = new System.Windows.Forms.Button();
			this.cmdRenameNode = new System.Windows.Forms.Button();
			this.cmdRemoveNode = new System.Windows.Forms.Button();
			this.cmdSave = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.tabTemplate.SuspendLayout();
			this.tabSettings.SuspendLayout();
			this.tabProperties.SuspendLayout();
			this.tabHierarchy.SuspendLayout();
			this.grpFiles.SuspendLayout();
			this.grpUpload.SuspendLayout();
			this.grpServer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numLoadDelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numMaxVersions)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numExpirationYears)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvProperties)).BeginInit();
			this.SuspendLayout();
			// 
			// tabTemplate
			// 
			this.tabTemplate.Controls.Add(this.tabSettings);
			this.tabTemplate.Controls.Add(this.tabProperties);
			this.tabTemplate.Controls.Add(this.tabHierarchy);
			this.tabTemplate.Location = new System.Drawing.Point(8, 8);
			this.tabTemplate.Name = "tabTemplate";
			this.tabTemplate.SelectedIndex = 0;
			this.tabTemplate.Size = new System.Drawing.Size(744, 480);
			this.tabTemplate.TabIndex = 0;
			// 
			// tabSettings
			// 
			this.tabSettings.Controls.Add(this.grpFiles);
			this.tabSettings.Controls.Add(this.grpServer);
			this.tabSettings.Controls.Add(this.grpUpload);
			this.tabSettings.Name = "tabSettings";
			this.tabSettings.TabIndex = 0;
			this.tabSettings.Text = "Settings";
			// 
			// grpFiles
			// 
			this.grpFiles.Location = new System.Drawing.Point(8, 8);
			this.grpFiles.Name = "grpFiles";
			this.grpFiles.Size = new System.Drawing.Size(352, 176);
			this.grpFiles.TabIndex = 0;
			this.grpFiles.TabStop = false;
			this.grpFiles.Text = "Files";
			AddSettingRow(this.grpFiles, this.txtDefaultPath, "txtDefaultPath", "Default Image Folder:", 24, 208);
			AddSettingRow(this.grpFiles, this.txtFilenameExtension, "txtFilenameExtension", "Filename Extension:", 52, 80);
			AddSettingRow(this.grpFiles, this.numLoadDelay, "numLoadDelay", "Load Delay (ms):", 80, 80);
			this.numLoadDelay.Increment = new decimal(new int[] {100, 0, 0, 0});
			this.numLoadDelay.Maximum = new decimal(new int[] {3600000, 0, 0, 0});
			PlaceControl(this.grpFiles, this.chkSelectText, "chkSelectText", "Select text on entry", 8, 110, 168, 20);
			PlaceControl(this.grpFiles, this.chkShowReport, "chkShowReport", "Show load report", 180, 110, 164, 20);
			PlaceControl(this.grpFiles, this.chkRenameFiles, "chkRenameFiles", "Rename files to title", 8, 138, 168, 20);
			PlaceControl(this.grpFiles, this.chkDeleteFiles, "chkDeleteFiles", "Delete files after load", 180, 138, 164, 20);
			// 
			// grpServer
			// 
			this.grpServer.Location = new System.Drawing.Point(8, 192);
			this.grpServer.Name = "grpServer";
			this.grpServer.Size = new System.Drawing.Size(352, 172);
			this.grpServer.TabIndex = 1;
			this.grpServer.TabStop = false;
			this.grpServer.Text = "Server";
			AddSettingRow(this.grpServer, this.txtServer, "txtServer", "Server:", 24, 208);
			AddSettingRow(this.grpServer, this.txtProxy, "txtProxy", "Proxy:", 52, 208);
			AddSettingRow(this.grpServer, this.txtDomain, "txtDomain", "Domain:", 80, 208);
			AddSettingRow(this.grpServer, this.txtLogin, "txtLogin", "Login:", 108, 208);
			AddSettingRow(this.grpServer, this.txtPassword, "txtPassword", "Password:", 136, 208);
			this.txtPassword.PasswordChar = '*';
			// 
			// grpUpload
			// 
			this.grpUpload.Location = new System.Drawing.Point(368, 8);
			this.grpUpload.Name = "grpUpload";
			this.grpUpload.Size = new System.Drawing.Size(352, 284);
			this.grpUpload.TabIndex = 2;
			this.grpUpload.TabStop = false;
			this.grpUpload.Text = "Upload";
			PlaceControl(this.grpUpload, this.rbScripted, "rbScripted", "Scripted upload (loader script)", 8, 22, 332, 20);
			PlaceControl(this.grpUpload, this.rbIntake, "rbIntake", "Intake package", 8, 46, 332, 20);
			AddSettingRow(this.grpUpload, this.txtIntakeFolder, "txtIntakeFolder", "Intake Folder:", 78, 208);
			AddSettingRow(this.grpUpload, this.txtLoaderPath, "txtLoaderPath", "Loader Path:", 106, 208);
			AddSettingRow(this.grpUpload, this.txtDefaultCol, "txtDefaultCol", "Default Collection:", 134, 208);
			PlaceControl(this.grpUpload, this.chkCreateHierarchy, "chkCreateHierarchy", "Create missing collections", 8, 164, 332, 20);
			PlaceControl(this.grpUpload, this.chkAllowVersions, "chkAllowVersions", "Add a version to a file with the same title", 8, 190, 332, 20);
			AddSettingRow(this.grpUpload, this.numMaxVersions, "numMaxVersions", "Max Versions:", 222, 80);
			this.numMaxVersions.Maximum = new decimal(new int[] {100000, 0, 0, 0});
			AddSettingRow(this.grpUpload, this.numExpirationYears, "numExpirationYears", "Expiration (years):", 250, 80);
			this.numExpirationYears.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			// 
			// tabProperties
			// 
			this.tabProperties.Controls.Add(this.dgvProperties);
			this.tabProperties.Name = "tabProperties";
			this.tabProperties.TabIndex = 1;
			this.tabProperties.Text = "Properties";
			// 
			// dgvProperties
			// 
			// Rows are added with cmdAddProperty: typing into the grid's new row loses the
			// values or fails under Mono when the grid is bound to a DataTable.
			this.dgvProperties.AllowUserToAddRows = false;
			this.dgvProperties.AllowUserToResizeRows = false;
			this.dgvProperties.AutoGenerateColumns = false;
			this.dgvProperties.Location = new System.Drawing.Point(8, 8);
			this.dgvProperties.Name = "dgvProperties";
			this.dgvProperties.RowHeadersWidth = 24;
			this.dgvProperties.Size = new System.Drawing.Size(720, 406);
			this.dgvProperties.TabIndex = 0;
			this.dgvProperties.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvProperties_DataError);
			PlaceControl(this.tabProperties, this.cmdAddProperty, "cmdAddProperty", "Add &Property", 8, 422, 104, 24);
			this.cmdAddProperty.Click += new System.EventHandler(this.cmdAddProperty_Click);
			PlaceControl(this.tabProperties, this.cmdRemoveProperty, "cmdRemoveProperty", "Remove P&roperty", 120, 422, 104, 24);
			this.cmdRemoveProperty.Click += new System.EventHandler(this.cmdRemoveProperty_Click);
			// 
			// tabHierarchy
			// 
			this.tabHierarchy.Controls.Add(this.tvHierarchy);
			this.tabHierarchy.Name = "tabHierarchy";
			this.tabHierarchy.TabIndex = 2;
			this.tabHierarchy.Text = "Hierarchy";
			// 
			// tvHierarchy
			// 
			this.tvHierarchy.HideSelection = false;
			this.tvHierarchy.LabelEdit = true;
			this.tvHierarchy.Location = new System.Drawing.Point(8, 8);
			this.tvHierarchy.Name = "tvHierarchy";
			this.tvHierarchy.Size = new System.Drawing.Size(600, 438);
			this.tvHierarchy.TabIndex = 0;
			this.tvHierarchy.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvHierarchy_AfterLabelEdit);
			PlaceControl(this.tabHierarchy, this.cmdAddNode, "cmdAddNode", "&Add", 620, 8, 104, 24);
			this.cmdAddNode.Click += new System.EventHandler(this.cmdAddNode_Click);
			PlaceControl(this.tabHierarchy, this.cmdRenameNode, "cmdRenameNode", "Re&name", 620, 40, 104, 24);
			this.cmdRenameNode.Click += new System.EventHandler(this.cmdRenameNode_Click);
			PlaceControl(this.tabHierarchy, this.cmdRemoveNode, "cmdRemoveNode", "&Remove", 620, 72, 104, 24);
			this.cmdRemoveNode.Click += new System.EventHandler(this.cmdRemoveNode_Click);
			// 
			// frmTemplate
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 532);
			this.Controls.Add(this.tabTemplate);
			PlaceControl(this, this.cmdSave, "cmdSave", "&Save", 584, 498, 80, 24);
			this.cmdSave.Click += new System.EventHandler(this.cmdSave_Click);
			PlaceControl(this, this.cmdCancel, "cmdCancel", "Cancel", 672, 498, 80, 24);
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTemplate";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Template";
			this.tabTemplate.ResumeLayout(false);
			this.tabSettings.ResumeLayout(false);
			this.tabProperties.ResumeLayout(false);
			this.tabHierarchy.ResumeLayout(false);
			this.grpFiles.ResumeLayout(false);
			this.grpUpload.ResumeLayout(false);
			this.grpServer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numLoadDelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numMaxVersions)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numExpirationYears)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvProperties)).EndInit();
			this.ResumeLayout(false);

		}

		//******************************************************************
		//
		// Places a setting input with its caption label on a group box.
		// Inputs are numbered in the order they are added.
		//
		//******************************************************************
		private static void AddSettingRow(System.Windows.Forms.GroupBox grp, System.Windows.Forms.Control input, string name, string caption, int top, int width)
		{
			System.Windows.Forms.Label lbl = new System.Windows.Forms.Label();
			lbl.Location = new System.Drawing.Point(8, top);
			// The label is named after the input's name minus its first three characters, e.g.
			// "txtServer" gives "lblServer".
			lbl.Name = "lbl" + name.Substring(3);
			lbl.Size = new System.Drawing.Size(120, 20);
			lbl.Text = caption;
			grp.Controls.Add(lbl);
			// The input starts 2 pixels higher than its label; its left edge, 132, is the label's
			// left edge 8 plus the label's width 120 plus 4.
			input.Location = new System.Drawing.Point(132, top - 2);
			input.Name = name;
			input.Size = new System.Drawing.Size(width, 20);
			// The count already includes the label, so in grpFiles the three inputs get TabIndex
			// 1, 3 and 5, and the first check box, placed by PlaceControl, gets 6.
			input.TabIndex = grp.Controls.Count;
			grp.Controls.Add(input);
		}

		//******************************************************************
		//
		// Places a check box, radio button or button on its container.
		// Controls are numbered in the order they are added.
		//
		//******************************************************************
		private static void PlaceControl(System.Windows.Forms.Control parent, System.Windows.Forms.Control c, string name, string text, int left, int top, int width, int height)
		{
			c.Location = new System.Drawing.Point(left, top);
			c.Name = name;
			c.Size = new System.Drawing.Size(width, height);
			// The index is the number of children before this control is added; on the form itself
			// tabTemplate comes first, so cmdSave gets 1 and cmdCancel gets 2.
			c.TabIndex = parent.Controls.Count;
			c.Text = text;
			parent.Controls.Add(c);
		}
		#endregion

		#region Settings
		/// <summary>
		/// These read row 0 of Settings, not the controls, so they return the loaded values until
		/// cmdSave copies the controls into that row.
		/// </summary>
		public string pDefaultPath { get { return GetSettingString("DefaultPath"); } }
		public string pFilenameExtension { get { return GetSettingString("FilenameExtension"); } }
		public bool pSelectText { get { return GetSettingBool("SelectText"); } }
		public bool pIsScriptedUpload { get { return GetSettingBool("IsScriptedUpload"); } }
		/// <summary>
		/// Both upload flags are false in a new template; after a save they mirror rbScripted and
		/// rbIntake, which share a group box, so at most one of them is true.
		/// </summary>
		public bool pIsCIMUpload { get { return GetSettingBool("IsCIMUpload"); } }
		public string pIntakeFolder { get { return GetSettingString("IntakeFolder"); } }
		public int pLoadDelay { get { return GetSettingInt("LoadDelay"); } }
		public bool pShowReport { get { return GetSettingBool("ShowReport"); } }
		public bool pCreateHierarchy { get { return GetSettingBool("CreateHierarchy"); } }
		public bool pAllowVersions { get { return GetSettingBool("AllowVersions"); } }
		public int pMaxVersions { get { return GetSettingInt("MaxVersions"); } }
		public bool pRenameFiles { get { return GetSettingBool("RenameFiles"); } }
		public bool pDeleteFiles { get { return GetSettingBool("DeleteFiles"); } }
		public int pExpirationYears { get { return GetSettingInt("ExpirationYears"); } }
		public string pLoaderPath { get { return GetSettingString("LoaderPath"); } }
		public string pDefaultCol { get { return GetSettingString("DefaultCol"); } }
		public string pServer { get { return GetSettingString("Server"); } }
		public string pProxy { get { return GetSettingString("Proxy"); } }
		public string pDomain { get { return GetSettingString("Domain"); } }
		public string pLogin { get { return GetSettingString("Login"); } }
		public string pPassword { get { return GetSettingString("Password"); } }
		#endregion

		#region Property Grid
		/// <summary>
		/// Ordinals come from the schema built in CreateTemplateDataSet, from Property at 0 through
		/// ExpressionValue at 9; ReadXml with IgnoreSchema adds no columns, so the ordinals depend
		/// neither on the file nor on the grid's column order.
		/// </summary>
		public int pGRID_PROPERTY_COLUMN { get { return PropertyOrdinal("Property"); } }
		public int pGRID_LABEL_COLUMN { get { return PropertyOrdinal("Label"); } }
		public int pGRID_DATATYPE_COLUMN { get { return PropertyOrdinal("DataType"); } }
		public int pGRID_LENGTH_COLUMN { get { return PropertyOrdinal("Length"); } }
		public int pGRID_REQUIRED_COLUMN { get { return PropertyOrdinal("Required"); } }
		public int pGRID_INCLUDE_COLUMN { get { return PropertyOrdinal("Include"); } }
		public int pGRID_DISPLAY_COLUMN { get { return PropertyOrdinal("Display"); } }
		public int pGRID_ORDER_COLUMN { get { return PropertyOrdinal("Order"); } }
		public int pGRID_EXPRESSION_COLUMN { get { return PropertyOrdinal("IsExpression"); } }
		public int pGRID_EXPRESSION_VALUE_COLUMN { get { return PropertyOrdinal("ExpressionValue"); } }

		/// <summary>
		/// Each array has one entry per property row that is not deleted, in table order, so index
		/// i refers to the same property in every array.
		/// </summary>
		public string[] pDocushareLabels { get { return GetPropertyColumn("Label"); } }
		public string[] pDocushareTypes { get { return GetPropertyColumn("DataType"); } }
		public string[] pDocushareValidation { get { return GetPropertyColumn("Validation"); } }
		public string[] pDocushareRequired { get { return GetPropertyColumn("Required"); } }
		public string[] pDocushareDisplay { get { return GetPropertyColumn("Display"); } }
		public string[] pDocushareDisplayOrder { get { return GetPropertyColumn("Order"); } }
		public string[] pListValues { get { return GetPropertyColumn("ListValues"); } }

		//******************************************************************
		//
		// Returns the property table of the loaded template
		//
		//******************************************************************
		public DataTable getDataTable()
		{
			// The live table is returned, so it includes unsaved grid edits, and loaded rows
			// removed since the last accept stay in it with RowState Deleted.
			return dsTemplate.Tables[PROPERTIES_TABLE];
		}

		//******************************************************************
		//
		// Returns the ordinal of a column of the property table
		//
		//******************************************************************
		private int PropertyOrdinal(string column)
		{
			return dsTemplate.Tables[PROPERTIES_TABLE].Columns[column].Ordinal;
		}

		//******************************************************************
		//
		// Returns one column of the property table as text, in row order.
		// Flags give "True" or "False".
		//
		//******************************************************************
		private string[] GetPropertyColumn(string column)
		{
			ArrayList values = new ArrayList();
			foreach (DataRow dr in dsTemplate.Tables[PROPERTIES_TABLE].Rows)
			{
				// The fields of a deleted row cannot be read through its current version, so such
				// rows are skipped rather than read.
				if (dr.RowState != DataRowState.Deleted)
					values.Add(dr[column].ToString());
			}
			return (string[])values.ToArray(typeof(string));
		}
		#endregion

		#region Hierarchy
		//******************************************************************
		//
		// Returns the saved collection hierarchy as a new tree. Nodes[0] is
		// the top node.
		//
		//******************************************************************
		public System.Windows.Forms.TreeView getTree()
		{
			// The new TreeView is filled from the Hierarchy table, so unsaved edits in tvHierarchy
			// are not in it, and the caller's nodes are separate from the form's nodes.
			System.Windows.Forms.TreeView tv = new System.Windows.Forms.TreeView();
			BuildTree(tv.Nodes);
			return tv;
		}

		//******************************************************************
		//
		// Finds the node under start whose text equals title. With deep
		// set, all descendants are searched depth first; otherwise only
		// the children.
		//
		//******************************************************************
		public static System.Windows.Forms.TreeNode FindNodeByTitle(System.Windows.Forms.TreeNode start, string title, bool deep)
		{
			if (start == null)
				return null;
			// The start node itself is never compared. Each child is tested and, when deep is set,
			// searched before its next sibling: with children A (holding X) and X, a deep search
			// for X returns A's child.
			foreach (System.Windows.Forms.TreeNode tn in start.Nodes)
			{
				// The comparison is exact and case-sensitive.
				if (tn.Text == title)
					return tn;
				if (deep)
				{
					System.Windows.Forms.TreeNode found = FindNodeByTitle(tn, title, true);
					if (found != null)
						return found;
				}
			}
			return null;
		}//** end FindNodeByTitle

		//******************************************************************
		//
		// Fills a node collection from the Hierarchy table
		//
		//******************************************************************
		private void BuildTree(System.Windows.Forms.TreeNodeCollection nodes)
		{
			DataTable dt = dsTemplate.Tables[HIERARCHY_TABLE];
			Hashtable byId = new Hashtable();
			// A first pass makes a node for every row, so a row may name a parent that comes later
			// in the table.
			foreach (DataRow dr in dt.Rows)
				byId[(int)dr["Id"]] = new System.Windows.Forms.TreeNode((string)dr["Text"]);

			// Nodes are attached in row order, so siblings keep their order.
			foreach (DataRow dr in dt.Rows)
			{
				System.Windows.Forms.TreeNode tn = (System.Windows.Forms.TreeNode)byId[(int)dr["Id"]];
				System.Windows.Forms.TreeNode parent = (System.Windows.Forms.TreeNode)byId[(int)dr["Parent"]];
				// The Hashtable gives null for an Id that no row has, such as the default -1, so
				// that row becomes a top-level node, as does a row that names itself as its
				// parent.
				if (parent == null || parent == tn)
					nodes.Add(tn);
				else
					parent.Nodes.Add(tn);
			}
		}//** end BuildTree

		//******************************************************************
		//
		// Writes the tree into the Hierarchy table in pre-order
		//
		//******************************************************************
		private void SaveTree(System.Windows.Forms.TreeNodeCollection nodes, int parentId, ref int nextId)
		{
			DataTable dt = dsTemplate.Tables[HIERARCHY_TABLE];
			foreach (System.Windows.Forms.TreeNode tn in nodes)
			{
				// The ref counter runs through the whole recursion, so ids are unique and follow
				// pre-order: R with children A (holding B) and C gives R 1/-1, A 2/1, B 3/2, C
				// 4/1.
				int id = nextId++;
				dt.Rows.Add(new object[] {id, parentId, tn.Text});
				SaveTree(tn.Nodes, id, ref nextId);
			}
		}//** end SaveTree

		//******************************************************************
		//
		// Adds a child collection under the selected node
		//
		//******************************************************************
		private void cmdAddNode_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode parent = this.tvHierarchy.SelectedNode;
			// With nothing selected, the new child goes under the first top node, which is created
			// with the default root text when the tree is empty.
			if (parent == null)
			{
				if (this.tvHierarchy.Nodes.Count == 0)
					this.tvHierarchy.Nodes.Add(NEW_ROOT_TEXT);
				parent = this.tvHierarchy.Nodes[0];
			}
			System.Windows.Forms.TreeNode tn = parent.Nodes.Add(NEW_NODE_TEXT);
			parent.Expand();
			// The new node is selected and put into label editing; because LabelEdit is on,
			// tvHierarchy_AfterLabelEdit checks whatever text the user leaves.
			this.tvHierarchy.SelectedNode = tn;
			this.tvHierarchy.Focus();
			tn.BeginEdit();
		}//** end cmdAddNode_Click

		//******************************************************************
		//
		// Starts editing the text of the selected node
		//
		//******************************************************************
		private void cmdRenameNode_Click(object sender, System.EventArgs e)
		{
			if (this.tvHierarchy.SelectedNode == null)
				return;
			this.tvHierarchy.Focus();
			this.tvHierarchy.SelectedNode.BeginEdit();
		}//** end cmdRenameNode_Click

		//******************************************************************
		//
		// Removes the selected node and its children. The top node stays.
		//
		//******************************************************************
		private void cmdRemoveNode_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.TreeNode tn = this.tvHierarchy.SelectedNode;
			// Parent is null for every top-level node, not only Nodes[0], so no top-level node can
			// be removed here.
			if (tn == null || tn.Parent == null)
				return;
			tn.Remove();
		}//** end cmdRemoveNode_Click

		//******************************************************************
		//
		// A node text cannot be edited to blank
		//
		//******************************************************************
		private void tvHierarchy_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			// Label is null when the edit is cancelled, and that case passes; text made only of
			// spaces cancels the edit, so the node keeps its old text.
			if (e.Label != null && e.Label.Trim().Equals(""))
				e.CancelEdit = true;
		}
		#endregion

		#region Load and Save
		//******************************************************************
		//
		// Creates the empty template with its three tables
		//
		//******************************************************************
		private static DataSet CreateTemplateDataSet()
		{
			// Every load reads into this schema, since LoadTemplate ignores the file's schema; a
			// new setting or property needs its column here and its copy in FillControls and
			// cmdSave.
			DataSet ds = new DataSet("Template");

			DataTable dt = ds.Tables.Add(SETTINGS_TABLE);
			AddColumn(dt, "DefaultPath", typeof(string), "");
			AddColumn(dt, "FilenameExtension", typeof(string), "");
			AddColumn(dt, "SelectText", typeof(bool), false);
			AddColumn(dt, "IsScriptedUpload", typeof(bool), false);
			AddColumn(dt, "IsCIMUpload", typeof(bool), false);
			AddColumn(dt, "IntakeFolder", typeof(string), "");
			AddColumn(dt, "LoadDelay", typeof(int), 0);
			AddColumn(dt, "ShowReport", typeof(bool), false);
			AddColumn(dt, "CreateHierarchy", typeof(bool), false);
			AddColumn(dt, "AllowVersions", typeof(bool), false);
			AddColumn(dt, "MaxVersions", typeof(int), 0);
			AddColumn(dt, "RenameFiles", typeof(bool), false);
			AddColumn(dt, "DeleteFiles", typeof(bool), false);
			AddColumn(dt, "ExpirationYears", typeof(int), 0);
			AddColumn(dt, "LoaderPath", typeof(string), "");
			AddColumn(dt, "DefaultCol", typeof(string), "");
			AddColumn(dt, "Server", typeof(string), "");
			AddColumn(dt, "Proxy", typeof(string), "");
			AddColumn(dt, "Domain", typeof(string), "");
			AddColumn(dt, "Login", typeof(string), "");
			AddColumn(dt, "Password", typeof(string), "");

			dt = ds.Tables.Add(PROPERTIES_TABLE);
			AddColumn(dt, "Property", typeof(string), "");
			AddColumn(dt, "Label", typeof(string), "");
			// New property rows start with the type "String", which is one of the DATA_TYPES
			// items.
			AddColumn(dt, "DataType", typeof(string), "String");
			AddColumn(dt, "Length", typeof(string), "");
			AddColumn(dt, "Required", typeof(bool), false);
			AddColumn(dt, "Include", typeof(bool), false);
			AddColumn(dt, "Display", typeof(bool), false);
			AddColumn(dt, "Order", typeof(string), "");
			AddColumn(dt, "IsExpression", typeof(bool), false);
			AddColumn(dt, "ExpressionValue", typeof(string), "");
			AddColumn(dt, "ListValues", typeof(string), "");
			AddColumn(dt, "Validation", typeof(string), "");

			dt = ds.Tables.Add(HIERARCHY_TABLE);
			AddColumn(dt, "Id", typeof(int), 0);
			// The default -1 matches no Id, so BuildTree puts a row that keeps this default at the
			// top level.
			AddColumn(dt, "Parent", typeof(int), -1);
			AddColumn(dt, "Text", typeof(string), "");
			return ds;
		}

		private static void AddColumn(DataTable dt, string name, Type type, object defaultValue)
		{
			// This default is what NewRow puts in each field, and what cmdSave compares against to
			// find blank property rows.
			DataColumn dc = dt.Columns.Add(name, type);
			dc.DefaultValue = defaultValue;
		}

		//******************************************************************
		//
		// Loads the template file. A missing file gives the empty template.
		// A missing column or a null value keeps its default.
		//
		//******************************************************************
		private void LoadTemplate()
		{
			dsTemplate = CreateTemplateDataSet();
			// Read into the template's own tables, so that columns a file lacks take their defaults.
			if (!strTemplatePath.Equals("") && File.Exists(strTemplatePath))
				dsTemplate.ReadXml(strTemplatePath, XmlReadMode.IgnoreSchema);
			// Every setting reader uses Rows[0], so a file with no settings row gets one filled
			// with the column defaults.
			if (dsTemplate.Tables[SETTINGS_TABLE].Rows.Count == 0)
				dsTemplate.Tables[SETTINGS_TABLE].Rows.Add(dsTemplate.Tables[SETTINGS_TABLE].NewRow());
			// Both sends take the load collection from the <FileName> node, so a new hierarchy has one.
			if (dsTemplate.Tables[HIERARCHY_TABLE].Rows.Count == 0)
			{
				// Id 1 with Parent -1 and Id 2 with Parent 1 give one top node holding a single
				// child.
				dsTemplate.Tables[HIERARCHY_TABLE].Rows.Add(new object[] {1, -1, NEW_ROOT_TEXT});
				dsTemplate.Tables[HIERARCHY_TABLE].Rows.Add(new object[] {2, 1, "<FileName>"});
			}
			// Rows read by ReadXml or added here are in the Added state; accepting them makes this
			// the baseline, so Cancel's RejectChanges returns to it instead of removing every row.
			dsTemplate.AcceptChanges();
		}//** end LoadTemplate

		private string GetSettingString(string column)
		{
			// ToString turns a DBNull value into "".
			return dsTemplate.Tables[SETTINGS_TABLE].Rows[0][column].ToString();
		}

		private bool GetSettingBool(string column)
		{
			// The value is unboxed directly, so the column must stay of type bool; the same holds
			// for int in GetSettingInt.
			return (bool)dsTemplate.Tables[SETTINGS_TABLE].Rows[0][column];
		}

		private int GetSettingInt(string column)
		{
			return (int)dsTemplate.Tables[SETTINGS_TABLE].Rows[0][column];
		}

		//******************************************************************
		//
		// Shows the loaded template in the controls
		//
		//******************************************************************
		private void FillControls()
		{
			this.txtDefaultPath.Text = pDefaultPath;
			this.txtFilenameExtension.Text = pFilenameExtension;
			// Setting Value outside Minimum..Maximum throws, so stored values are clamped first: a
			// LoadDelay of 5000000 shows as 3600000, and a save then stores 3600000.
			this.numLoadDelay.Value = Clamp(this.numLoadDelay, pLoadDelay);
			this.chkSelectText.Checked = pSelectText;
			this.chkShowReport.Checked = pShowReport;
			this.chkRenameFiles.Checked = pRenameFiles;
			this.chkDeleteFiles.Checked = pDeleteFiles;
			// Checking a radio button unchecks the other one in the same group box, so if both
			// stored flags are true, only rbIntake ends up checked.
			this.rbScripted.Checked = pIsScriptedUpload;
			this.rbIntake.Checked = pIsCIMUpload;
			this.txtIntakeFolder.Text = pIntakeFolder;
			this.txtLoaderPath.Text = pLoaderPath;
			this.txtDefaultCol.Text = pDefaultCol;
			this.chkCreateHierarchy.Checked = pCreateHierarchy;
			this.chkAllowVersions.Checked = pAllowVersions;
			this.numMaxVersions.Value = Clamp(this.numMaxVersions, pMaxVersions);
			this.numExpirationYears.Value = Clamp(this.numExpirationYears, pExpirationYears);
			this.txtServer.Text = pServer;
			this.txtProxy.Text = pProxy;
			this.txtDomain.Text = pDomain;
			this.txtLogin.Text = pLogin;
			this.txtPassword.Text = pPassword;

			BindPropertyGrid();

			// The tree is filled from the table in its accepted state and then expanded to show
			// every level.
			BuildTree(this.tvHierarchy.Nodes);
			this.tvHierarchy.ExpandAll();
		}//** end FillControls

		private static decimal Clamp(System.Windows.Forms.NumericUpDown num, int value)
		{
			// With the default Minimum of 0, a stored -5 gives 0, and a stored 1200 in
			// numExpirationYears gives its Maximum of 1000.
			return Math.Max(num.Minimum, Math.Min(num.Maximum, value));
		}

		//******************************************************************
		//
		// Creates the grid columns and binds the grid to the Properties table
		//
		//******************************************************************
		private void BindPropertyGrid()
		{
			DataTable dt = dsTemplate.Tables[PROPERTIES_TABLE];

			System.Windows.Forms.DataGridViewComboBoxColumn colType = new System.Windows.Forms.DataGridViewComboBoxColumn();
			colType.Items.AddRange(DATA_TYPES);
			// A type the list does not know is kept as it is, not reported as an error.
			foreach (DataRow dr in dt.Rows)
			{
				string type = dr["DataType"].ToString();
				if (!colType.Items.Contains(type))
					colType.Items.Add(type);
			}

			// Columns are cleared first, so binding again does not duplicate them;
			// AutoGenerateColumns is off, so only these twelve columns appear.
			this.dgvProperties.Columns.Clear();
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Property", "Property", 84));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Label", "Label", 100));
			this.dgvProperties.Columns.Add(GridColumn(colType, "DataType", "Type", 76));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Length", "Length", 46));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewCheckBoxColumn(), "Required", "Req.", 34));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewCheckBoxColumn(), "Include", "Incl.", 34));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewCheckBoxColumn(), "Display", "Disp.", 34));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Order", "Order", 40));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewCheckBoxColumn(), "IsExpression", "Expr.", 34));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "ExpressionValue", "Expression", 100));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "ListValues", "List Values", 90));
			this.dgvProperties.Columns.Add(GridColumn(new System.Windows.Forms.DataGridViewTextBoxColumn(), "Validation", "Validation", 80));

			// The grid edits the table directly, so Save has no values to copy back from it.
			this.dgvProperties.DataSource = dt;
		}//** end BindPropertyGrid

		private static System.Windows.Forms.DataGridViewColumn GridColumn(System.Windows.Forms.DataGridViewColumn col, string property, string header, int width)
		{
			col.DataPropertyName = property;
			col.HeaderText = header;
			// The column name is "col" plus the table column's name, e.g. "colDataType";
			// DataPropertyName binds the grid column to that table column.
			col.Name = "col" + property;
			col.Width = width;
			// Sorting is off so that the grid order stays the row order the callers read.
			col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			return col;
		}

		//******************************************************************
		//
		// Adds a property row with the default values and moves to it
		//
		//******************************************************************
		private void cmdAddProperty_Click(object sender, System.EventArgs e)
		{
			// A cell or row still being edited is committed first, so the values typed into it are
			// kept before the new row is added.
			this.dgvProperties.EndEdit();
			DataTable dt = dsTemplate.Tables[PROPERTIES_TABLE];
			this.BindingContext[dt].EndCurrentEdit();
			// NewRow fills every field with its default, so this row counts as blank in cmdSave
			// and is dropped there unless something in it is changed.
			dt.Rows.Add(dt.NewRow());
			this.dgvProperties.Focus();
			// The new row is the grid's last row, since sorting is off and the grid has no user
			// new-row line; the cursor moves to its Property cell.
			this.dgvProperties.CurrentCell = this.dgvProperties.Rows[this.dgvProperties.Rows.Count - 1].Cells[0];
		}//** end cmdAddProperty_Click

		//******************************************************************
		//
		// Removes the property row of the current cell
		//
		//******************************************************************
		private void cmdRemoveProperty_Click(object sender, System.EventArgs e)
		{
			if (this.dgvProperties.CurrentRow == null)
				return;
			// A pending cell edit is dropped first. A row loaded from the file is only marked
			// Deleted, so Cancel can bring it back, while a row added since the last accept is
			// removed at once.
			this.dgvProperties.CancelEdit();
			DataRowView drv = (DataRowView)this.dgvProperties.CurrentRow.DataBoundItem;
			drv.Row.Delete();
		}//** end cmdRemoveProperty_Click

		//******************************************************************
		//
		// Keeps a bad cell value from raising the grid's error dialog
		//
		//******************************************************************
		private void dgvProperties_DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
		{
			e.ThrowException = false;
		}

		//******************************************************************
		//
		// Copies the controls and the tree into the template and writes it
		//
		//******************************************************************
		private void cmdSave_Click(object sender, System.EventArgs e)
		{
			this.dgvProperties.EndEdit();
			DataTable dtProps = dsTemplate.Tables[PROPERTIES_TABLE];
			// Commits a row still being added in the grid.
			this.BindingContext[dtProps].EndCurrentEdit();

			// Every setting is overwritten from its control, whether it changed or not.
			DataRow dr = dsTemplate.Tables[SETTINGS_TABLE].Rows[0];
			dr["DefaultPath"] = this.txtDefaultPath.Text;
			dr["FilenameExtension"] = this.txtFilenameExtension.Text;
			dr["SelectText"] = this.chkSelectText.Checked;
			dr["IsScriptedUpload"] = this.rbScripted.Checked;
			dr["IsCIMUpload"] = this.rbIntake.Checked;
			dr["IntakeFolder"] = this.txtIntakeFolder.Text;
			// Decimal control values are cast to int to match the int columns that GetSettingInt
			// unboxes.
			dr["LoadDelay"] = (int)this.numLoadDelay.Value;
			dr["ShowReport"] = this.chkShowReport.Checked;
			dr["CreateHierarchy"] = this.chkCreateHierarchy.Checked;
			dr["AllowVersions"] = this.chkAllowVersions.Checked;
			dr["MaxVersions"] = (int)this.numMaxVersions.Value;
			dr["RenameFiles"] = this.chkRenameFiles.Checked;
			dr["DeleteFiles"] = this.chkDeleteFiles.Checked;
			dr["ExpirationYears"] = (int)this.numExpirationYears.Value;
			dr["LoaderPath"] = this.txtLoaderPath.Text;
			dr["DefaultCol"] = this.txtDefaultCol.Text;
			dr["Server"] = this.txtServer.Text;
			dr["Proxy"] = this.txtProxy.Text;
			dr["Domain"] = this.txtDomain.Text;
			dr["Login"] = this.txtLogin.Text;
			dr["Password"] = this.txtPassword.Text;

			// Empty cells are stored as the column default rather than as null, and a row
			// left entirely at its defaults (added but never filled in) is dropped.
			foreach (DataRow row in dtProps.Select())
			{
				// Select() returns an array of the rows that are not deleted, so deleting rows
				// inside this loop is allowed, and rows already deleted are not read.
				bool isBlank = true;
				foreach (DataColumn dc in dtProps.Columns)
				{
					if (row[dc] == DBNull.Value)
						row[dc] = dc.DefaultValue;
					// Equals compares the boxed values, so one field that differs from its default
					// keeps the row: a row whose only change is a ticked Required holds true
					// against the default false, and it stays.
					isBlank = isBlank && row[dc].Equals(dc.DefaultValue);
				}
				if (isBlank)
					row.Delete();
			}

			// Old rows are deleted, not cleared, so that Cancel after a failed write can restore them.
			foreach (DataRow row in dsTemplate.Tables[HIERARCHY_TABLE].Select())
				row.Delete();
			// Ids restart at 1 on every save, so the saved rows are numbered 1 to n in pre-order,
			// and top nodes have Parent -1.
			int nextId = 1;
			SaveTree(this.tvHierarchy.Nodes, -1, ref nextId);

			try
			{
				// The schema is written into the file, but LoadTemplate reads with IgnoreSchema,
				// so this form loads by its own schema in any case.
				dsTemplate.WriteXml(strTemplatePath, XmlWriteMode.WriteSchema);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(this, ex.Message, "Template not saved", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				// Without AcceptChanges the changes stay pending and the form stays open, so Save
				// can be tried again.
				return;
			}
			// After a successful write the saved state becomes the baseline: deleted rows are
			// dropped, and a later RejectChanges no longer undoes this save.
			dsTemplate.AcceptChanges();
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}//** end cmdSave_Click

		//******************************************************************
		//
		// Closes the form without writing the template
		//
		//******************************************************************
		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			// Grid edits went straight into the table; they are dropped with the rest.
			this.dgvProperties.CancelEdit();
			// RejectChanges reverts all three tables to the last accepted state, including the
			// settings and tree rows written by a save whose file write failed.
			this.dsTemplate.RejectChanges();
			// The caller sees DialogResult.Cancel; the controls are not refilled, since the form
			// closes.
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}
		#endregion
	}
}
