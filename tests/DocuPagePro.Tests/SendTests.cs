/*
 * Runs end-to-end sends through the main window with templates set up for scripted loads into a
 * store folder or for intake packages. Each test gets a `Session` from `Session.Opened` with its
 * template changes, fills in the three batch files with `EnterBatch`, and queues dialog answers
 * before clicking `cmdSend`. `Click` then checks that every queued answer was used and that no
 * unexpected dialog showed. The assertions read back the store's files and index, the load report,
 * the batch folder, or the zip packages and their manifest.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DocuPagePro.Tests
{
	public class SendTests
	{
		/// <summary>
		/// Resolves the loader executable by climbing six directories above the test data folder,
		/// so the path depends on the build output layout.
		/// </summary>
		private static readonly string Loader = Path.GetFullPath(Path.Combine(Session.DataPath, "../../../../../../stubs/dsxloader/bin/Release/net48/dsxloader.exe"));

		/// <summary>The base template sending through scripts to the store folder beside the batch.</summary>
		private static Session Scripted(bool createHierarchy, bool deleteFiles)
		{
			// The change runs on the base template before it is written, and the session then
			// opens it on a.tif.
			return Session.Opened(ds =>
			{
				DataRow r = ds.Tables["Settings"].Rows[0];
				r["IsScriptedUpload"] = true;
				r["LoaderPath"] = Loader;
				// With `DefaultPath` set to Root/batch, this gives Root/batch/../store, which is
				// the same Root/store folder the tests read.
				r["Server"] = Path.Combine(r["DefaultPath"].ToString(), "..", "store");
				r["DefaultCol"] = "Collection-1";
				r["CreateHierarchy"] = createHierarchy;
				r["AllowVersions"] = true;
				r["DeleteFiles"] = deleteFiles;
			});
		}

		/// <summary>
		/// Opening leaves a.tif selected, so the first values go to it. Each `Enter` raises lost
		/// focus on its last field, Customer No, to commit the values. The asserted stored names
		/// follow Department_CustomerNo, so AP and 1 give AP_1.tif.
		/// </summary>
		private static void EnterBatch(Session s)
		{
			s.Enter("Title", "Invoice A", "Department", "AP", "Customer No", "1");
			s.Select("b.tif");
			s.Enter("Title", "Invoice B", "Department", "HR", "Customer No", "2");
			s.Select("c.tif");
			s.Enter("Title", "Invoice C", "Department", "AP", "Customer No", "3");
		}

		private static void Uncheck(Session s, params string[] files)
		{
			foreach (string f in files)
			{
				s.Select(f);
				// `Select` moves the selection first, so `SelectedIndex` is the index of the file
				// being unchecked.
				s.Files.SetItemChecked(s.Files.SelectedIndex, false);
			}
		}

		//******************************************************************
		//
		// Send, scripted: each checked file goes to the store in the
		// collection made from its values, with its properties; a second
		// send adds a version.
		//
		//******************************************************************
		[Fact]
		public void ScriptedSendLoadsFilesIntoTheirCollections()
		{
			using (Session s = Scripted(true, false))
			{
				string store = Path.Combine(s.Root, "store");
				EnterBatch(s);
				// Answers are queued in the order the dialogs appear: a yes to the message box,
				// then OK on the status dialog.
				s.Yes();
				s.Status();
				s.Click("cmdSend");
				// The status dialog's label text is the last entry `Answer` records.
				Assert.Equal("Status: Loading completed without errors.", s.Seen[s.Seen.Count - 1]);
				Assert.True(File.Exists(Path.Combine(store, "AP", "AP_1.tif")));
				Assert.True(File.Exists(Path.Combine(store, "AP", "AP_3.tif")));
				Assert.True(File.Exists(Path.Combine(store, "HR", "HR_2.tif")));
				string index = File.ReadAllText(Path.Combine(store, "store.index"));
				Assert.Contains("AP/AP_1.tif\ttitle=Invoice A\tversion=1\tdept=AP\tcustno=1", index);
				// After a successful send the batch holds no temp folder.
				Assert.False(Directory.Exists(Path.Combine(s.Batch, "temp")));

				// With `DeleteFiles` off the sources remain, so only a.tif goes out again. It
				// becomes version 2, and its previous copy is kept as AP_1.tif.v1. The AP_3 line
				// still shows version 1 from the first send.
				Uncheck(s, "b.tif", "c.tif");
				s.Yes();
				s.Status();
				s.Click("cmdSend");
				index = File.ReadAllText(Path.Combine(store, "store.index"));
				Assert.Contains("AP/AP_1.tif\ttitle=Invoice A\tversion=2", index);
				Assert.Contains("AP/AP_3.tif\ttitle=Invoice C\tversion=1", index);
				Assert.True(File.Exists(Path.Combine(store, "AP", "AP_1.tif.v1")));
			}
		}

		//******************************************************************
		//
		// A file gone from the batch folder fails its put: FAILURE! and the
		// load report opens; with delete files on, the loaded sources go.
		//
		//******************************************************************
		[Fact]
		public void FailedPutOpensLoadReportAndLoadedFilesAreDeleted()
		{
			using (Session s = Scripted(true, true))
			{
				EnterBatch(s);
				// Removing a.tif makes its put fail.
				File.Delete(Path.Combine(s.Batch, "a.tif"));
				s.Yes();
				// Here no status dialog is queued. The HTML report is closed instead, and any
				// status dialog would be flagged as unexpected.
				s.Browser();
				s.Click("cmdSend");
				Assert.Contains("FAILURE! Could Not load AP_1.tif", File.ReadAllText(Path.Combine(s.Batch, "DocuPagePro_LoadReport.htm")));
				// With `DeleteFiles` on, b.tif and c.tif are gone after loading, while HR_2 still
				// reached the store.
				Assert.False(File.Exists(Path.Combine(s.Batch, "b.tif")));
				Assert.False(File.Exists(Path.Combine(s.Batch, "c.tif")));
				Assert.True(File.Exists(Path.Combine(s.Root, "store", "HR", "HR_2.tif")));
			}
		}

		//******************************************************************
		//
		// Without hierarchy creation a missing collection sends the file to
		// the default collection.
		//
		//******************************************************************
		[Fact]
		public void WithoutHierarchyCreationFilesGoToTheDefaultCollection()
		{
			using (Session s = Scripted(false, false))
			{
				EnterBatch(s);
				Uncheck(s, "b.tif", "c.tif");
				s.Yes();
				s.Status();
				s.Click("cmdSend");
				Assert.True(File.Exists(Path.Combine(s.Root, "store", "AP_1.tif")));
				// With hierarchy creation off, AP_1.tif lands directly in the store folder and no
				// AP collection folder is made.
				Assert.False(Directory.Exists(Path.Combine(s.Root, "store", "AP")));
			}
		}

		/// <summary>The base template sending intake packages, files renamed to their titles.</summary>
		private static Session Intake()
		{
			return Session.Opened(ds =>
			{
				DataRow r = ds.Tables["Settings"].Rows[0];
				r["IsScriptedUpload"] = false;
				r["IsCIMUpload"] = true;
				// Creates Root/intake and stores its full path, because the test lists that folder
				// afterwards.
				r["IntakeFolder"] = Directory.CreateDirectory(Path.Combine(r["DefaultPath"].ToString(), "..", "intake")).FullName;
				r["RenameFiles"] = true;
				r["MaxVersions"] = 2;
				r["ExpirationYears"] = 1;
			});
		}

		private static XmlDocument Manifest(ZipFile zip)
		{
			XmlDocument doc = new XmlDocument();
			// Reads manifest.xml from the package as a stream, and each call parses it again.
			doc.Load(zip.GetInputStream(zip.GetEntry("manifest.xml")));
			return doc;
		}

		//******************************************************************
		//
		// Send, intake: the intake folder gets a package holding the renamed
		// files and a manifest of their values and collection paths.
		//
		//******************************************************************
		[Fact]
		public void IntakeSendWritesPackageIntoIntakeFolder()
		{
			using (Session s = Intake())
			{
				EnterBatch(s);
				s.Yes();
				s.Status();
				s.Click("cmdSend");
				string[] packages = Directory.GetFiles(Path.Combine(s.Root, "intake"));
				Assert.Single(packages);
				using (ZipFile zip = new ZipFile(packages[0]))
				{
					// The renamed entry is found by its title-based name, and its uncompressed
					// size is checked against a fixed byte count.
					Assert.Equal(1118, zip.GetEntry("Invoice A.tif").Size);
					XmlElement entry = (XmlElement)Manifest(zip).SelectSingleNode("/intake/entry[@title='Invoice A']");
					Assert.Equal("Invoice A.tif", entry.GetAttribute("file"));
					Assert.Equal("AP", entry.GetAttribute("path"));
					Assert.Equal("2", entry.SelectSingleNode("attribute[@name='max_versions']").InnerText);
					// The expiration date is parsed as local time, and its year must be the
					// current year plus `ExpirationYears` (1).
					Assert.Equal(DateTime.Now.Year + 1, XmlConvert.ToDateTime(entry.SelectSingleNode("attribute[@name='expiration_date']").InnerText, XmlDateTimeSerializationMode.Local).Year);
					Assert.Equal("AP", entry.SelectSingleNode("attribute[@name='dept']").InnerText);
					// There is one manifest entry per checked file, so three.
					Assert.Equal(3, Manifest(zip).SelectNodes("/intake/entry").Count);
				}
				// The RalraVio folder under local application data must hold no subfolders after
				// the send.
				Assert.Empty(Directory.GetDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalraVio")));
			}
		}

		//******************************************************************
		//
		// Two files renamed to the same name go into two packages.
		//
		//******************************************************************
		[Fact]
		public void ClashingNamesGoIntoSeparatePackages()
		{
			using (Session s = Intake())
			{
				EnterBatch(s);
				// `EnterBatch` leaves c.tif selected, so this retitles c.tif. It then clashes with
				// a.tif, both renamed Invoice A.tif.
				s.Enter("Title", "Invoice A");
				Uncheck(s, "b.tif");
				s.Yes();
				s.Status();
				s.Click("cmdSend");
				string[] packages = Directory.GetFiles(Path.Combine(s.Root, "intake"));
				// With b.tif unchecked, the two clashing files yield two packages, and the first
				// entry of each is titled Invoice A.
				Assert.Equal(2, packages.Length);
				foreach (string p in packages)
					using (ZipFile zip = new ZipFile(p))
						Assert.Equal("Invoice A", ((XmlElement)Manifest(zip).SelectSingleNode("/intake/entry")).GetAttribute("title"));
			}
		}
	}
}
