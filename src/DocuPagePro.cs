using System;
using System.IO;
using System.Windows.Forms;

namespace DocuPagePro
{
	//******************************************************************
	//
	// Start class: the program's data folder and its entry point.
	//
	//******************************************************************
	public class DocuPagePro
	{
		/// <summary>
		/// Folder of the internal database, the default template folder and Proof.htm.
		/// </summary>
		public static string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalraVio", "DocuPagePro");

		/// <summary>
		/// An optional argument names the template folder.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			if (args.Length > 0)
				Application.Run(new frmMain(args[0]));
			else
				Application.Run(new frmMain());
		}
	}
}
