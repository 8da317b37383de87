// Stand-in for the image viewer ActiveX control (AxSCRIBBLELib.AxImageViewer) that the main
// window hosts. It shows the images for real with System.Drawing: one page of a file at a time,
// a TIFF's frames being its pages.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace AxSCRIBBLELib
{
	public class AxImageViewer : System.Windows.Forms.Panel, ISupportInitialize
	{
		private PictureBox picture = new PictureBox();
		private string fileName = "";
		private int totalPages = 0;
		private int view = 10;
		private double viewSize = 100;

		public AxImageViewer()
		{
			this.AutoScroll = true;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Controls.Add(picture);
		}

		/// <summary>
		/// The designer assigns the saved control state; the stand-in keeps none.
		/// </summary>
		public AxHost.State OcxState { get; set; }

		public void BeginInit() { }

		public void EndInit() { }

		/// <summary>
		/// The file shown; "" clears the viewer.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set
			{
				fileName = value;
				if (value.Equals(""))
				{
					SetImage(null);
					totalPages = 0;
				}
			}
		}

		/// <summary>
		/// 8: ViewSize percent, 9: fit to window, 10: best fit.
		/// </summary>
		public int View
		{
			get { return view; }
			set { view = value; ApplyView(); }
		}

		public double ViewSize
		{
			get { return viewSize; }
			set { viewSize = value; ApplyView(); }
		}

		//******************************************************************
		//
		// Loads one page (1-based) of the file. Returns 1 when shown.
		//
		//******************************************************************
		public int LoadMultiPage(string path, int page)
		{
			try
			{
				// A FileStream lets the paths built with '\' resolve.
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
				using (Image img = Image.FromStream(fs))
				{
					totalPages = img.GetFrameCount(FrameDimension.Page);
					img.SelectActiveFrame(FrameDimension.Page, page - 1);
					SetImage(new Bitmap(img));
				}
				fileName = path;
				return 1;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public int GetTotalPage()
		{
			return totalPages;
		}

		private void SetImage(Image img)
		{
			if (picture.Image != null)
				picture.Image.Dispose();
			picture.Image = img;
			ApplyView();
		}

		private void ApplyView()
		{
			picture.Dock = DockStyle.None;
			if (view == 9)
			{
				picture.SizeMode = PictureBoxSizeMode.StretchImage;
				picture.Dock = DockStyle.Fill;
			}
			else if (view == 10)
			{
				picture.SizeMode = PictureBoxSizeMode.Zoom;
				picture.Dock = DockStyle.Fill;
			}
			else
			{
				picture.SizeMode = PictureBoxSizeMode.StretchImage;
				picture.Location = new Point(0, 0);
				if (picture.Image != null)
					picture.Size = new Size((int)(picture.Image.Width * viewSize / 100), (int)(picture.Image.Height * viewSize / 100));
			}
		}
	}
}
