/*
 * Drives the template editor through Template > Edit and saves a new template. It then reads the
 * saved XML back with a separate `frmTemplate` to check its settings, property lists, grid rows
 * and hierarchy tree, and opens it in the main window to check the built property panel. Further
 * tests call `FindNodeByTitle` on a template's tree, and build a template from a path that does
 * not exist.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DocuPagePro.Tests
{
	public class TemplateTests
	{
		//******************************************************************
		//
		// Template > Edit with a new name creates the template; reopened, it
		// shows every value again, and Template > Open builds the panel.
		//
		//******************************************************************
		[Fact]
		public void EditCreatesTemplateThatOpenUses()
		{
			using (Session s = new Session())
			{
				// The name typed into the selector does not exist yet, so Edit opens the editor on
				// a new template.
				s.PickTemplate("Invoices");
				s.Expect("frmTemplate", f =>
				{
					Session.Get<TextBox>(f, "txtDefaultPath").Text = s.Batch;
					Session.Get<TextBox>(f, "txtFilenameExtension").Text = "tif";
					Session.Get<RadioButton>(f, "rbScripted").Checked = true;
					Session.Get<NumericUpDown>(f, "numMaxVersions").Value = 3;
					TabControl tabs = Session.Get<TabControl>(f, "tabTemplate");
					// Each tab switch is followed by `DoEvents`, so the switch is processed before
					// that tab's grid or tree is touched.
					tabs.SelectedIndex = 1;
					Application.DoEvents();
					DataGridView grid = Session.Get<DataGridView>(f, "dgvProperties");
					// Each row lists property, label, data type, length, required, expression
					// value, order, is-expression and list values. Only Load File Name is an
					// expression, built from {dept} and {custno}.
					string[][] rows = {
						new string[] {"title", "Title", "String", "40", "True", "", "1", "", ""},
						new string[] {"dept", "Department", "List", "", "True", "", "2", "", "AP|HR"},
						new string[] {"custno", "Customer No", "Integer", "5", "True", "", "3", "", ""},
						new string[] {"filename", "Load File Name", "String", "", "", "{dept}_{custno}", "4", "True", ""}};
					foreach (string[] r in rows)
					{
						Session.Press(f, "Add &Property");
						// "Add &Property" appends a row, so the last row is the one to fill.
						DataGridViewRow row = grid.Rows[grid.Rows.Count - 1];
						row.Cells["colProperty"].Value = r[0];
						row.Cells["colLabel"].Value = r[1];
						row.Cells["colDataType"].Value = r[2];
						row.Cells["colLength"].Value = r[3];
						row.Cells["colRequired"].Value = r[4] == "True";
						row.Cells["colInclude"].Value = true;
						row.Cells["colDisplay"].Value = true;
						row.Cells["colExpressionValue"].Value = r[5];
						row.Cells["colOrder"].Value = r[6];
						row.Cells["colIsExpression"].Value = r[7] == "True";
						row.Cells["colListValues"].Value = r[8];
					}
					tabs.SelectedIndex = 2;
					Application.DoEvents();
					TreeView tree = Session.Get<TreeView>(f, "tvHierarchy");
					tree.Nodes[0].Text = "Store (collection-1) <Root>";
					tree.Nodes[0].Nodes[0].Text = "<dept>";
					tree.SelectedNode = tree.Nodes[0].Nodes[0];
					Session.Press(f, "&Add");
					tree.SelectedNode.Text = "<FileName>";
					Session.Press(f, "&Save");
				});
				s.Click("menuFileEdit");

				// A new editor instance over the saved file checks what was persisted, not what is
				// still held in the dialog.
				frmTemplate t = new frmTemplate(Path.Combine(s.Templates, "Invoices.xml"));
				Assert.Equal(s.Batch, t.pDefaultPath);
				Assert.Equal("tif", t.pFilenameExtension);
				Assert.True(t.pIsScriptedUpload);
				Assert.False(t.pIsCIMUpload);
				Assert.Equal(3, t.pMaxVersions);
				Assert.Equal(new string[] {"Title", "Department", "Customer No", "Load File Name"}, t.pDocushareLabels);
				Assert.Equal(new string[] {"String", "List", "Integer", "String"}, t.pDocushareTypes);
				// Required flags come back as strings, and Load File Name was never set required.
				Assert.Equal(new string[] {"True", "True", "True", "False"}, t.pDocushareRequired);
				Assert.Equal("AP|HR", t.pListValues[1]);
				DataTable dt = t.getDataTable();
				// Row 3 of the default view is the Load File Name row, with its expression and
				// flag kept.
				Assert.Equal("{dept}_{custno}", dt.DefaultView[3][t.pGRID_EXPRESSION_VALUE_COLUMN].ToString());
				Assert.Equal("True", dt.DefaultView[3][t.pGRID_EXPRESSION_COLUMN].ToString());
				TreeNode root = t.getTree().Nodes[0];
				Assert.Equal("Store (collection-1) <Root>", root.Text);
				Assert.Equal("<FileName>", root.Nodes[0].Nodes[0].Text);
				Assert.Single(root.Nodes);
				t.Dispose();

				s.Open("Invoices", "a.tif");
				Assert.Equal(3, s.Files.Items.Count);
				// `Field` walks the panel as label and value pairs, so six controls are three
				// pairs for the four properties.
				Assert.Equal(6, s.Panel.Controls.Count);
				Assert.Equal(System.Drawing.Color.Red, s.Panel.Controls[0].ForeColor);
				Assert.IsType<ComboBox>(s.Field("Department"));
				// The List type yields a combo box whose two items come from "AP|HR".
				Assert.Equal(2, ((ComboBox)s.Field("Department")).Items.Count);
			}
		}

		//******************************************************************
		//
		// What frmMain reads that the edit job does not show.
		//
		//******************************************************************
		[Fact]
		public void FindNodeByTitleSearchesDeepOnlyWhenAsked()
		{
			frmTemplate t = new frmTemplate(Path.Combine(Session.DataPath, "base.xml"));
			TreeNode root = t.getTree().Nodes[0];
			// <FileName> sits below the root's first child. A deep search finds it, a shallow one
			// returns null, and a title absent from the tree gives null.
			Assert.Equal("<FileName>", frmTemplate.FindNodeByTitle(root, "<FileName>", true).Text);
			Assert.Null(frmTemplate.FindNodeByTitle(root, "<FileName>", false));
			Assert.Null(frmTemplate.FindNodeByTitle(root, "<Missing>", true));
			t.Dispose();
		}

		[Fact]
		public void NewTemplateGivesEmptyStrings()
		{
			// A random file name under the temp folder gives a path that does not exist, yet the
			// tree still has <FileName> directly under its root.
			frmTemplate t = new frmTemplate(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml"));
			TreeNode root = t.getTree().Nodes[0];
			Assert.Equal("<FileName>", frmTemplate.FindNodeByTitle(root, "<FileName>", false).Text);
			// The properties are read after `Dispose`, and they are still readable then.
			t.Dispose();
			// C# concatenation treats null as empty, so this equals "" when each of the ten values
			// is either empty or null.
			Assert.Equal("", t.pDefaultPath + t.pFilenameExtension + t.pIntakeFolder + t.pLoaderPath + t.pDefaultCol
				+ t.pServer + t.pProxy + t.pDomain + t.pLogin + t.pPassword);
			Assert.Empty(t.pDocushareLabels);
			Assert.Equal(0, t.getDataTable().Rows.Count);
		}
	}
}
