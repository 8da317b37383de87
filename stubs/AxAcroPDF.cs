// Stand-in for the PDF renderer ActiveX control (AxAcroPDFLib.AxAcroPDF) that the main window
// lays over its image viewer for PDF files. It renders nothing: it shows the path it was given.
using System;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
	public class AxAcroPDF : System.Windows.Forms.Label
	{
		public AxAcroPDF()
		{
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
		}

		/// <summary>
		/// The PDF file to show.
		/// </summary>
		public string src
		{
			get { return this.Text; }
			set { this.Text = "PDF document:\n" + value; }
		}
	}
}
