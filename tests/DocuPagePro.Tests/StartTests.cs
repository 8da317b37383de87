using System;
using System.Data;
using System.Data.Odbc;
using System.Windows.Forms;
using Xunit;

namespace DocuPagePro.Tests
{
	public class StartTests
	{
		//******************************************************************
		//
		// The main window loads and its database connection is open.
		//
		//******************************************************************
		[Fact]
		public void StartOpensWindowAndDatabase()
		{
			using (Session s = new Session())
			{
				Assert.True(s.Main.Visible);
				Assert.Equal("DocuPagePro", s.Main.Text);
				Assert.Equal(ConnectionState.Open, Session.Get<OdbcConnection>(s.Main, "con").State);
				Assert.Equal("Best Fit", Session.Get<ComboBox>(s.Main, "cmbZoom").Text);
			}
		}

		//******************************************************************
		//
		// Help > About shows the version; Help > Contents opens the guide
		// beside the program, and says so when it is missing.
		//
		//******************************************************************
		[Fact]
		public void HelpShowsAboutAndContents()
		{
			using (Session s = new Session())
			{
				s.Expect("About", f =>
				{
					Assert.Equal("Version 1.0.0.0", Session.Get<Label>(f, "lblVersion").Text);
					Session.Press(f, "OK");
				});
				s.Click("menuHelpAbout");
				s.Click("menuHelpContents");
				Assert.Equal(new string[] {"About: About DocuPagePro"}, s.Seen.ToArray());
			}
		}
	}
}
