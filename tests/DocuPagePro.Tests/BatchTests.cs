/*
 * Each test drives the main window through a Session opened on a batch folder holding a.tif, b.tif
 * and c.tif. It then checks the file list, the property fields, the message boxes recorded in
 * s.Seen (prefixed "MessageBoxForm: "), the database tables read with Session.Scalar, and the
 * Proof.htm report. The answer to a message box is given by Yes, No or Ok before the click that
 * raises the box, as the order of calls in every test shows. Each session sits in a using block,
 * so it is disposed even when an assertion fails.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace DocuPagePro.Tests
{
	public class BatchTests
	{
		private static string ProofReport()
		{
			// Proof.htm sits in the program's data folder next to the internal database, so the
			// report from cmdProof is read back from DocuPagePro.appDataPath.
			return File.ReadAllText(Path.Combine(DocuPagePro.appDataPath, "Proof.htm"));
		}

		//******************************************************************
		//
		// Template > Open lists the batch checked; reopening the folder
		// asks, and Yes brings the stored values back. A file added to
		// the folder since is listed checked and keeps what is entered.
		//
		//******************************************************************
		[Fact]
		public void OpenListsBatchAndReusesStoredValues()
		{
			using (Session s = Session.Opened(null))
			{
				// The ObjectCollection is copied to an array so Assert.Equal compares the listed
				// names in order, not the collection instance.
				Assert.Equal(new object[] {"a.tif", "b.tif", "c.tif"}, new System.Collections.ArrayList(s.Files.Items).ToArray());
				Assert.Equal(3, s.Files.CheckedItems.Count);
				s.Enter("Title", "Invoice A");
				// Invoice A was typed for a.tif, so seeing it in the Title field after the reopen
				// shows the stored value was reused rather than cleared.
				s.Open("t", "b.tif", true);
				Assert.Contains("MessageBoxForm: Batch already exists in database. Use existing property values?", s.Seen);
				Assert.Equal("Invoice A", s.Field("Title").Text);
				// d.tif is a copy of a.tif, so it is a readable image; the next Open lists it as a
				// fourth checked file.
				File.Copy(Path.Combine(s.Batch, "a.tif"), Path.Combine(s.Batch, "d.tif"));
				s.Open("t", "b.tif", true);
				Assert.Equal(4, s.Files.CheckedItems.Count);
				s.Select("d.tif");
				s.Enter("Title", "Invoice D");
				// Selecting away and back makes the window save d.tif's value on leave and load it
				// again; Invoice D coming back shows both steps worked.
				s.Select("a.tif");
				s.Select("d.tif");
				Assert.Equal("Invoice D", s.Field("Title").Text);
			}
		}

		//******************************************************************
		//
		// The file buttons and the list move the selection; the viewer
		// shows the file, a PDF shows in the PDF control, and with the
		// viewer off only the values load.
		//
		//******************************************************************
		[Fact]
		public void BrowseMovesSelectionAndShowsFile()
		{
			using (Session s = Session.Opened(null))
			{
				s.Enter("Title", "Invoice A");
				s.Click("cmdFileLast");
				Assert.Equal("c.tif", s.Files.SelectedItem);
				// c.tif has three pages, the same count the page buttons reach in the viewer test.
				Assert.Equal("3", Session.Get<TextBox>(s.Main, "txtPages").Text);
				s.Click("cmdFilePrevious");
				Assert.Equal("b.tif", s.Files.SelectedItem);
				s.Click("cmdFileNext");
				Assert.Equal("c.tif", s.Files.SelectedItem);
				s.Click("cmdFileFirst");
				Assert.Equal("a.tif", s.Files.SelectedItem);
				Assert.Equal("Invoice A", s.Field("Title").Text);

				// With the viewer off, selecting b.tif leaves the image caption on a.tif while the
				// fields still load b.tif's values, which are empty.
				Session.Get<CheckBox>(s.Main, "chkViewer").Checked = false;
				s.Select("b.tif");
				Assert.EndsWith("a.tif", Session.Get<GroupBox>(s.Main, "grpImg").Text);
				Assert.Equal("", s.Field("Title").Text);

				// The PDF is copied from the folder above Session.DataPath into the batch as
				// guide.pdf.
				File.Copy(Path.Combine(Session.DataPath, "..", "DocuPagePro.pdf"), Path.Combine(s.Batch, "guide.pdf"));
				Session.Get<CheckBox>(s.Main, "chkViewer").Checked = true;
				// Template p is changed to take pdf files, so only guide.pdf is listed after the
				// Open.
				s.Template("p", ds => ds.Tables["Settings"].Rows[0]["FilenameExtension"] = "pdf");
				s.Open("p", "guide.pdf", false);
				Assert.Equal(new object[] {"guide.pdf"}, new System.Collections.ArrayList(s.Files.Items).ToArray());
				AxAcroPDFLib.AxAcroPDF pdf = Session.Get<AxAcroPDFLib.AxAcroPDF>(s.Main, "axPdf1");
				Assert.EndsWith("guide.pdf", pdf.src);
				// A PDF goes to the PDF control (axPdf1), whose src is set to the file's path, and
				// the image group box is hidden.
				Assert.False(Session.Get<GroupBox>(s.Main, "grpImg").Visible);
			}
		}

		//******************************************************************
		//
		// The View Size list sizes the image; the page buttons step through
		// a multi-page TIFF.
		//
		//******************************************************************
		[Fact]
		public void ViewSizeAndPageButtonsChangeTheImage()
		{
			using (Session s = Session.Opened(null))
			{
				s.Select("c.tif");
				AxSCRIBBLELib.AxImageViewer viewer = Session.Get<AxSCRIBBLELib.AxImageViewer>(s.Main, "axImageViewer1");
				PictureBox picture = Session.Get<PictureBox>(viewer, "picture");
				// Only a View other than 9 or 10 gives the picture an explicit size: the image
				// size times ViewSize/100, with Dock None.
				Session.Get<ComboBox>(s.Main, "cmbZoom").SelectedIndex = 3;
				Assert.Equal(new System.Drawing.Size(60, 80), picture.Size);
				Session.Get<ComboBox>(s.Main, "cmbZoom").SelectedIndex = 10;
				// StretchImage together with Dock Fill is set only for View 9, so index 10 must
				// select fit to window.
				Assert.Equal(PictureBoxSizeMode.StretchImage, picture.SizeMode);
				Assert.Equal(DockStyle.Fill, picture.Dock);

				TextBox page = Session.Get<TextBox>(s.Main, "txtCurPage");
				Assert.Equal("1", page.Text);
				// The viewer copies the loaded frame into a Bitmap, so the cast holds. A red value
				// of 255 here and 0 on page 3 shows that a different frame was loaded.
				Assert.Equal(255, ((System.Drawing.Bitmap)picture.Image).GetPixel(40, 60).R);
				s.Click("cmdBMNext");
				Assert.Equal("2", page.Text);
				s.Click("cmdBMLast");
				Assert.Equal("3", page.Text);
				Assert.Equal(0, ((System.Drawing.Bitmap)picture.Image).GetPixel(40, 60).R);
				// Next on the last page stays at 3; the page buttons do not wrap around.
				s.Click("cmdBMNext");
				Assert.Equal("3", page.Text);
				s.Click("cmdBMPrev");
				Assert.Equal("2", page.Text);
				s.Click("cmdBMFirst");
				Assert.Equal("1", page.Text);
			}
		}

		//******************************************************************
		//
		// Values typed are saved when the field is left; Ctrl+N saves and
		// moves on; going back shows them.
		//
		//******************************************************************
		[Fact]
		public void EnteredValuesAreSavedOnLeaveAndCtrlN()
		{
			using (Session s = Session.Opened(null))
			{
				s.Enter("Title", "Invoice A");
				s.Field("Customer No").Text = "42";
				// Ctrl+N is raised on the Customer No field itself, so the save must happen
				// without the field losing focus first.
				Session.Raise(s.Field("Customer No"), "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.N));
				Assert.Equal("b.tif", s.Files.SelectedItem);
				// The next file starts with empty fields; the earlier value reappears only after
				// going back.
				Assert.Equal("", s.Field("Customer No").Text);
				s.Enter("Title", "Invoice B");
				s.Click("cmdFilePrevious");
				Assert.Equal("Invoice A", s.Field("Title").Text);
				Assert.Equal("42", s.Field("Customer No").Text);
				s.Click("cmdFileNext");
				Assert.Equal("Invoice B", s.Field("Title").Text);
			}
		}

		//******************************************************************
		//
		// Clear empties the current file's values; Remove, after Yes,
		// every file's.
		//
		//******************************************************************
		[Fact]
		public void ClearEmptiesCurrentFileAndRemoveEveryFile()
		{
			using (Session s = Session.Opened(null))
			{
				s.Enter("Title", "Invoice A");
				s.Select("b.tif");
				s.Enter("Title", "Invoice B");
				// Clear affects only b.tif, the selected file; a.tif keeps Invoice A.
				s.Click("cmdClear");
				Assert.Equal("", s.Field("Title").Text);
				s.Select("a.tif");
				Assert.Equal("Invoice A", s.Field("Title").Text);

				// No refuses the Remove, so the value stays; Yes then lets Remove empty every
				// file.
				s.No();
				s.Click("cmdRemove");
				Assert.Equal("Invoice A", s.Field("Title").Text);
				s.Yes();
				s.Click("cmdRemove");
				s.Select("c.tif");
				s.Select("a.tif");
				Assert.Equal("", s.Field("Title").Text);
				// Convert.ToInt64 lets the assertion hold whatever integer type the count comes
				// back as.
				Assert.Equal(0L, Convert.ToInt64(Session.Scalar("select count(*) from [File Property Data] where Property_Value<>''")));
			}
		}

		//******************************************************************
		//
		// Proof lists a required value left empty, a non-number in an
		// Integer property and two files given the same name; clean values
		// pass; unchecked files are left out, and with none checked Proof
		// says so.
		//
		//******************************************************************
		[Fact]
		public void ProofReportsErrorsOfCheckedFilesOnly()
		{
			using (Session s = Session.Opened(null))
			{
				// Enter takes name and value pairs. a.tif and c.tif both get Department AP and
				// Customer No 42, so both are named AP_42.tif; b.tif has an empty Title and x1 as
				// Customer No.
				s.Enter("Title", "A", "Department", "AP", "Customer No", "42");
				s.Select("b.tif");
				s.Enter("Title", "", "Department", "HR", "Customer No", "x1");
				s.Select("c.tif");
				s.Enter("Title", "C", "Department", "AP", "Customer No", "42");
				s.Browser();
				s.Click("cmdProof");
				string report = ProofReport();
				Assert.Contains("Duplicate FileNames Found", report);
				Assert.Contains("AP_42.tif", report);
				Assert.Contains("<b>Empty string</b>", report);
				Assert.Contains("Cannot be converted to an Integer", report);

				s.Select("b.tif");
				// Unchecking b.tif (index 1) drops its errors, and changing c.tif to 43 ends the
				// duplicate, so Proof finds nothing.
				s.Files.SetItemChecked(1, false);
				s.Select("c.tif");
				s.Enter("Customer No", "43");
				s.Ok();
				s.Click("cmdProof");
				Assert.Equal("MessageBoxForm: No proofing errors found!", s.Seen[s.Seen.Count - 1]);

				// Each file is selected before it is unchecked; with all three unchecked, Proof
				// reports that no files are checked.
				for (int i = 0; i < 3; i++)
				{
					s.Files.SelectedIndex = i;
					s.Files.SetItemChecked(i, false);
				}
				s.Ok();
				s.Click("cmdProof");
				Assert.Equal("MessageBoxForm: No files checked for loading", s.Seen[s.Seen.Count - 1]);
			}
		}

		//******************************************************************
		//
		// Duplicate names alone fail the proof: the report opens, and Send
		// is cancelled; so does an error in a file other than the last.
		//
		//******************************************************************
		[Fact]
		public void AnyFailedFileOrDuplicateFailsTheProof()
		{
			using (Session s = Session.Opened(null))
			{
				// Every value here is valid, so only the shared name AP_42.tif fails the proof.
				s.Enter("Title", "A", "Department", "AP", "Customer No", "42");
				s.Select("b.tif");
				s.Enter("Title", "B", "Department", "HR", "Customer No", "7");
				s.Select("c.tif");
				s.Enter("Title", "C", "Department", "AP", "Customer No", "42");
				s.Browser();
				s.Click("cmdProof");
				Assert.Contains("Duplicate FileNames Found", ProofReport());
				s.Ok();
				s.Click("cmdSend");
				Assert.StartsWith("MessageBoxForm: Data errors encountered during proof.", s.Seen[s.Seen.Count - 1]);

				// c.tif's change to 43 ends the duplicate; emptying a.tif's Title, the first file
				// rather than the last, must still stop Send.
				s.Enter("Customer No", "43");
				s.Select("a.tif");
				s.Enter("Title", "");
				s.Ok();
				s.Click("cmdSend");
				Assert.StartsWith("MessageBoxForm: Data errors encountered during proof.", s.Seen[s.Seen.Count - 1]);
			}
		}

		//******************************************************************
		//
		// A cancelled Template > Open leaves the open batch responding.
		//
		//******************************************************************
		[Fact]
		public void CancelledOpenKeepsTheBatchResponding()
		{
			using (Session s = Session.Opened(null))
			{
				// An empty template pick makes the Open end without a template; the window must
				// still edit, move, show images and save on leave.
				s.PickTemplate("");
				s.Click("menuFileOpen");
				s.Field("Title").Text = "Invoice A";
				s.Select("b.tif");
				Assert.Equal("b.tif", s.Files.SelectedItem);
				Assert.EndsWith("b.tif", Session.Get<GroupBox>(s.Main, "grpImg").Text);
				s.Select("a.tif");
				Assert.Equal("Invoice A", s.Field("Title").Text);
			}
		}

		//******************************************************************
		//
		// Template > Close empties the window; Exit saves the current
		// record and ends the program.
		//
		//******************************************************************
		[Fact]
		public void CloseEmptiesWindowAndExitSaves()
		{
			using (Session s = Session.Opened(null))
			{
				s.Click("menuFileClose");
				Assert.Empty(s.Files.Items);
				// Close removes every property field from the panel and clears the template name.
				Assert.Equal(0, s.Panel.Controls.Count);
				Assert.Equal("", Session.Get<TextBox>(s.Main, "txtTemplateName").Text);

				s.Open("t", "a.tif", true);
				s.Field("Title").Text = "Invoice A";
				// Title is set without leaving the field, so the single stored Invoice A can only
				// come from the save Exit performs.
				s.Click("menuFileExit");
				Assert.True(s.Main.IsDisposed);
				Assert.Equal(1L, Convert.ToInt64(Session.Scalar("select count(*) from [File Property Data] where Property_Value='Invoice A'")));
			}
		}

		//******************************************************************
		//
		// Utilities > Clear Batch stays hidden; its handler refuses while a
		// template is open and, after Yes, empties the batch tables.
		//
		//******************************************************************
		[Fact]
		public void ClearBatchRefusesWhileOpenThenEmptiesTables()
		{
			using (Session s = Session.Opened(null))
			{
				// The Utilities menu is hidden, but clicking its item still runs the handler.
				Assert.False(Session.Get<MenuItem>(s.Main, "menuUtil").Visible);
				s.Ok();
				s.Click("menuUtilClear");
				Assert.Equal("MessageBoxForm: Current template must be closed to clear out batch job", s.Seen[s.Seen.Count - 1]);
				s.Click("menuFileClose");
				// After Close, a Yes lets Clear Batch empty all four batch tables.
				s.Yes();
				s.Click("menuUtilClear");
				foreach (string table in new string[] {"Batch Data", "Mapped Fields", "File Property Data", "Mapped Properties to Load"})
					Assert.Equal(0L, Convert.ToInt64(Session.Scalar("select count(*) from [" + table + "]")));
			}
		}
	}
}
