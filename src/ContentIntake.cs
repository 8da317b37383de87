using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace DocuPagePro
{
	//******************************************************************
	//
	// Writes one intake package: a zip file holding the files of its
	// entries and manifest.xml, which names the submitter and, for each
	// entry, its file, title, collection path and attributes.
	//
	//******************************************************************
	public class ContentIntake
	{
		private string strZipPath;
		private XmlDocument manifest = new XmlDocument();
		private XmlElement curEntry = null;
		private List<string> files = new List<string>();

		public ContentIntake(string zipPath)
		{
			strZipPath = zipPath;
			manifest.AppendChild(manifest.CreateXmlDeclaration("1.0", "utf-8", null));
			manifest.AppendChild(manifest.CreateElement("intake"));
		}

		//******************************************************************
		//
		// Names who submits the package.
		//
		//******************************************************************
		public void begin(string user, string email, string phone)
		{
			XmlElement submitter = manifest.CreateElement("submitter");
			submitter.SetAttribute("user", user);
			submitter.SetAttribute("email", email);
			submitter.SetAttribute("phone", phone);
			manifest.DocumentElement.AppendChild(submitter);
		}

		//******************************************************************
		//
		// Starts an entry for a file of the current directory.
		//
		//******************************************************************
		public void startEntry(string fileName, string title, string path)
		{
			curEntry = manifest.CreateElement("entry");
			curEntry.SetAttribute("file", fileName);
			curEntry.SetAttribute("title", title);
			curEntry.SetAttribute("path", path);
			manifest.DocumentElement.AppendChild(curEntry);
			files.Add(Path.GetFullPath(fileName));
		}

		//******************************************************************
		//
		// Adds a property of the current entry; a DateTime is written in
		// ISO 8601.
		//
		//******************************************************************
		public void addAttribute(string name, object value)
		{
			XmlElement attribute = manifest.CreateElement("attribute");
			attribute.SetAttribute("name", name);
			if (value is DateTime)
				attribute.InnerText = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Local);
			else
				attribute.InnerText = value.ToString();
			curEntry.AppendChild(attribute);
		}

		public void endEntry()
		{
			curEntry = null;
		}

		//******************************************************************
		//
		// Writes the zip file: every entry's file, then the manifest.
		//
		//******************************************************************
		public void commit()
		{
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(strZipPath)))
			{
				foreach (string file in files)
				{
					zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)));
					using (FileStream fs = File.OpenRead(file))
					{
						fs.CopyTo(zip);
					}
				}
				zip.PutNextEntry(new ZipEntry("manifest.xml"));
				manifest.Save(zip);
			}
		}
	}
}
