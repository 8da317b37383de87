using System;
using System.Collections;

namespace DocuPagePro
{
	//******************************************************************
	//
	// The property values of a batch, keyed by file name. Each value is
	// the file's values joined by tabs, its title first.
	//
	//******************************************************************
	public class PropertyDictionary : DictionaryBase
	{
		public ICollection Keys
		{
			get { return Dictionary.Keys; }
		}

		public ICollection Values
		{
			get { return Dictionary.Values; }
		}
	}
}
