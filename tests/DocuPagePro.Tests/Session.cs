using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DocuPagePro.Tests
{
	//******************************************************************
	//
	// Drives the main window as a user does: frmMain made as Main makes
	// it, menu items and buttons clicked, and each modal dialog answered
	// from a timer, in the order the test queued the answers.
	//
	//******************************************************************
	public class Session : IDisposable
	{
		public static readonly string DataPath = Path.Combine(Path.GetDirectoryName(typeof(Session).Assembly.Location), "data");
		public frmMain Main;
		public string Root, Templates, Batch;
		/// <summary>Every dialog seen, as "kind: message".</summary>
		public List<string> Seen = new List<string>();
		private Queue<KeyValuePair<string, Action<Form>>> answers = new Queue<KeyValuePair<string, Action<Form>>>();
		private HashSet<Form> handled = new HashSet<Form>();
		private HashSet<Form> waiting = new HashSet<Form>();
		private Timer timer = new Timer();

		public Session()
		{
			Root = Path.Combine(Path.GetTempPath(), "dpp-" + Guid.NewGuid().ToString("N"));
			Templates = Directory.CreateDirectory(Path.Combine(Root, "templates")).FullName;
			Batch = Directory.CreateDirectory(Path.Combine(Root, "batch")).FullName;
			foreach (string f in Directory.GetFiles(DataPath, "*.tif"))
				File.Copy(f, Path.Combine(Batch, Path.GetFileName(f)));
			Main = new frmMain(Templates);
			Main.Show();
			Application.DoEvents();
			timer.Interval = 100;
			timer.Tick += new EventHandler(Answer);
			timer.Start();
		}

		public void Dispose()
		{
			timer.Stop();
			if (!Main.IsDisposed)
				Main.Close();
			Main.Dispose();
			Directory.Delete(Root, true);
		}

		//******************************************************************
		//
		// Dialogs and their answers
		//
		//******************************************************************
		private void Answer(object sender, EventArgs e)
		{
			// The file dialog's form comes back for each ShowDialog.
			handled.RemoveWhere(f => !f.Visible);
			foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
			{
				if (f == Main || !f.Modal || !f.Visible || handled.Contains(f)) continue;
				// A dialog is answered on the tick after the one that first sees it, once it is ready.
				if (!waiting.Remove(f))
				{
					waiting.Add(f);
					return;
				}
				handled.Add(f);
				string kind = f.GetType().Name;
				string text = kind == "MessageBoxForm" ? Get<string>(f, "msgbox_text") : kind == "Status" ? Get<Label>(f, "lblMessage").Text : f.Text;
				Seen.Add(kind + ": " + text);
				if (answers.Count == 0 || answers.Peek().Key != kind)
				{
					Seen.Add("UNEXPECTED " + kind);
					f.Close();
					return;
				}
				answers.Dequeue().Value(f);
				return;
			}
		}

		public void Expect(string kind, Action<Form> act)
		{
			answers.Enqueue(new KeyValuePair<string, Action<Form>>(kind, act));
		}

		public void Yes() { Expect("MessageBoxForm", f => Press(f, "Yes")); }
		public void No() { Expect("MessageBoxForm", f => Press(f, "No")); }
		public void Ok() { Expect("MessageBoxForm", f => Press(f, "OK")); }
		public void Status() { Expect("Status", f => Press(f, "OK")); }
		public void Browser() { Expect("HTMLBrowser", f => f.Close()); }

		public void PickTemplate(string name)
		{
			Expect("TemplateSelect", f => { Get<ComboBox>(f, "cmbTemplates").Text = name; Press(f, name == "" ? "Cancel" : "OK"); });
		}

		public void PickFile(string path)
		{
			Expect("DialogForm", f =>
			{
				foreach (Control c in f.Controls)
					if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
						c.Text = path;
				Press(f, "Open");
			});
		}

		/// <summary>Clicks a main window's menu item or button, then checks every queued answer was given.</summary>
		public void Click(string name)
		{
			object item = Get<object>(Main, name);
			if (item is MenuItem)
				((MenuItem)item).PerformClick();
			else
				((Button)item).PerformClick();
			Application.DoEvents();
			Assert.DoesNotContain(Seen, s => s.StartsWith("UNEXPECTED"));
			Assert.Empty(answers);
		}

		public static void Press(Control parent, string text)
		{
			foreach (Control c in parent.Controls)
			{
				if (c is Button && c.Text == text)
				{
					((Button)c).PerformClick();
					return;
				}
				Press(c, text);
			}
		}

		public static T Get<T>(object o, string field)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (fi != null) return (T)fi.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		public static void Raise(Control c, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
		}

		//******************************************************************
		//
		// The batch and its template
		//
		//******************************************************************
		public CheckedListBox Files { get { return Get<CheckedListBox>(Main, "listFiles"); } }
		public Panel Panel { get { return Get<Panel>(Main, "pnlProps"); } }

		/// <summary>The value control beside the label, in the property panel.</summary>
		public Control Field(string label)
		{
			for (int i = 0; i < Panel.Controls.Count; i += 2)
				if (Panel.Controls[i].Text == label) return Panel.Controls[i + 1];
			throw new ArgumentException(label);
		}

		/// <summary>Writes data/base.xml as templates/name.xml, its image folder the batch, after the change.</summary>
		public void Template(string name, Action<DataSet> change)
		{
			DataSet ds = new DataSet();
			ds.ReadXml(Path.Combine(DataPath, "base.xml"));
			ds.Tables["Settings"].Rows[0]["DefaultPath"] = Batch;
			if (change != null) change(ds);
			ds.WriteXml(Path.Combine(Templates, name + ".xml"), XmlWriteMode.WriteSchema);
		}

		/// <summary>Template > Open on the template, then the batch file chosen in the file dialog; reuse answers the question of a known folder.</summary>
		public void Open(string template, string file, bool? reuse = null)
		{
			PickTemplate(template);
			PickFile(Path.Combine(Batch, file));
			if (reuse == true) Yes();
			if (reuse == false) No();
			Click("menuFileOpen");
		}

		/// <summary>A session with the base template open on the batch.</summary>
		public static Session Opened(Action<DataSet> change)
		{
			Session s = new Session();
			s.Template("t", change);
			s.Open("t", "a.tif");
			return s;
		}

		/// <summary>Selects the file in the list, as a click on it does.</summary>
		public void Select(string file)
		{
			Files.SelectedIndex = Files.Items.IndexOf(file);
			Application.DoEvents();
		}

		/// <summary>Types the values into the panel for the selected file and leaves the last field.</summary>
		public void Enter(params string[] labelsAndValues)
		{
			for (int i = 0; i < labelsAndValues.Length; i += 2)
				Field(labelsAndValues[i]).Text = labelsAndValues[i + 1];
			Raise(Field(labelsAndValues[labelsAndValues.Length - 2]), "OnLostFocus", EventArgs.Empty);
		}

		public static object Scalar(string sql)
		{
			using (OdbcConnection con = new OdbcConnection(@"Driver={Microsoft Access Driver (*.mdb)};Dbq=" + Path.Combine(DocuPagePro.appDataPath, "DocuPagePro.mdb")))
			{
				con.Open();
				return new OdbcCommand(sql, con).ExecuteScalar();
			}
		}
	}
}
