// Stand-in for the scripted loader and the document server behind it. It runs one .dsx script
// and stores into a document store that is a plain folder on this machine: collections are
// folders, files are files, and <store>/store.index holds handles and properties.
// Usage: dsxloader.exe "<script path>"  (relative file names start from the working directory)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DocuPagePro
{
	//******************************************************************
	// One stored object: a collection (folder) or a file. Props keep the
	// order they were set in; names match in any case.
	//******************************************************************
	class StoreItem
	{
		public string Handle, Parent, Path;	// Path is relative to the store, with '/'
		public OrderedDictionary Props = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);

		public bool IsFile { get { return Handle.StartsWith("File-"); } }
	}

	class Program
	{
		const string RootHandle = "Collection-1";
		static readonly char[] Blanks = { ' ', '\t' };

		List<string> lines = new List<string>();
		Dictionary<string, int> labels = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		List<string> log = new List<string>();
		List<StoreItem> items = new List<StoreItem>();	// items[0] is Collection-1, not in the index
		string store = null;
		string current = RootHandle;
		string localDir = Environment.CurrentDirectory;

		static int Main(string[] args)
		{
			if (args.Length < 1 || !File.Exists(args[0]))
			{
				Console.WriteLine("usage: dsxloader <script.dsx>  (script not found)");
				return 1;
			}
			Program p = new Program();
			foreach (string l in File.ReadAllLines(args[0]))
				if (l.Trim().Length > 0)
					p.lines.Add(l);
			p.Run();
			return 0;
		}

		//******************************************************************
		// Runs the script lines in order, following goto and if.
		//******************************************************************
		void Run()
		{
			for (int i = 0; i < lines.Count; i++)
				if (lines[i].Trim().StartsWith(":"))
					labels[lines[i].Trim().Substring(1).Trim()] = i;
			int pc = 0;
			while (pc < lines.Count)
			{
				log.Add(">" + lines[pc]);
				string line = Expand(lines[pc].Trim());
				pc++;
				if (line.StartsWith("#") || line.StartsWith(":"))
					continue;
				int sp = line.IndexOfAny(Blanks);
				string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
				string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
				List<string> a = Split(rest);
				string a0 = a.Count > 0 ? a[0] : "", a1 = a.Count > 1 ? a[1] : "";
				try
				{
					switch (cmd)
					{
						case "exit":
							return;
						case "login":
						case "logout":
						case "errordlg":
							break;
						case "setparam":
							sp = rest.IndexOfAny(Blanks);
							if (a0.Equals("server", StringComparison.OrdinalIgnoreCase) && sp > 0)
								OpenStore(Unquote(rest.Substring(sp + 1)));
							break;
						case "lcd":
							localDir = a0;
							break;
						case "let":
							Let(rest);
							break;
						case "goto":
							if (labels.ContainsKey(a0))
								pc = labels[a0];
							else
								Print("ERROR: goto: no label " + a0);
							break;
						case "if":
							if (!If(a))
								pc++;
							break;
						case "echo":
							Print(rest.Replace("\"", ""));
							break;
						case "cd":
							Cd(a0);
							break;
						case "dir":
							Dir(a0);
							break;
						case "getprops":
							GetProps(a0);
							break;
						case "mkdir":
							MkDir(a0);
							break;
						case "put":
							Put(a0, null);
							break;
						case "newversion":
							Put(a0, a1);
							break;
						case "setprops":
							SetProps(a0, a1);
							break;
						case "writelog":
							using (StreamWriter w = new StreamWriter(a0, false, Encoding.Unicode))
								foreach (string l in log)
									w.WriteLine(l);
							break;
						default:
							Print("ERROR: unknown command " + cmd);
							break;
					}
				}
				catch (Exception x)
				{
					// A failing store or file operation ends the command, not the script.
					Status(1, cmd + ": " + x.Message);
				}
			}
		}

		void Print(string s)
		{
			log.Add(s);
			Console.WriteLine(s);
		}

		// Sets DSStatus; prints the error when there is one.
		void Status(int n, string error)
		{
			if (n != 0)
				Print("ERROR: " + error);
			vars["DSStatus"] = n.ToString();
		}

		//******************************************************************
		// Expands %NAME%, innermost first. A '%' followed by a name character
		// opens a name, any other '%' closes the open one. Unknown names give "".
		//******************************************************************
		string Expand(string s)
		{
			List<StringBuilder> stack = new List<StringBuilder>();
			stack.Add(new StringBuilder());
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '%')
					stack[stack.Count - 1].Append(c);
				else if (i + 1 < s.Length && (char.IsLetterOrDigit(s[i + 1]) || s[i + 1] == '_' || s[i + 1] == '-'))
					stack.Add(new StringBuilder());
				else if (stack.Count == 1)
					stack[0].Append(c);
				else
				{
					string name = stack[stack.Count - 1].ToString(), v;
					stack.RemoveAt(stack.Count - 1);
					stack[stack.Count - 1].Append(vars.TryGetValue(name, out v) ? v : "");
				}
			}
			for (int i = stack.Count - 1; i > 0; i--)	// a '%' never closed stays as written
				stack[i - 1].Append('%').Append(stack[i].ToString());
			return stack[0].ToString();
		}

		//******************************************************************
		// Splits arguments on blanks; double quotes group and are removed.
		//******************************************************************
		static List<string> Split(string s)
		{
			List<string> r = new List<string>();
			foreach (Match m in Regex.Matches(s, "(\"[^\"]*\"?|[^\\s\"])+"))
				r.Add(m.Value.Replace("\"", ""));
			return r;
		}

		static string Unquote(string s)
		{
			s = s.Trim();
			return (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') ? s.Substring(1, s.Length - 2) : s;
		}

		//******************************************************************
		// let NAME = "text" | let NAME=NAME+N
		//******************************************************************
		void Let(string rest)
		{
			int eq = rest.IndexOf('=');
			if (eq < 1)
			{
				Print("ERROR: let: no '=' in " + rest);
				return;
			}
			string name = rest.Substring(0, eq).Trim(), val = rest.Substring(eq + 1).Trim();
			int plus = val.LastIndexOf('+'), n, add;
			if (!val.StartsWith("\"") && plus > 0 && vars.ContainsKey(val.Substring(0, plus).Trim())
				&& int.TryParse(val.Substring(plus + 1).Trim(), out add))
			{
				int.TryParse(vars[val.Substring(0, plus).Trim()], out n);
				val = (n + add).ToString();
			}
			vars[name] = Unquote(val);
		}

		//******************************************************************
		// if A OP B then: OP is = (strings), > (numbers) or doesnotcontain.
		//******************************************************************
		bool If(List<string> a)
		{
			int end = a.Count, op = -1;
			if (end > 0 && a[end - 1].Equals("then", StringComparison.OrdinalIgnoreCase))
				end--;
			for (int i = 0; i < end && op < 0; i++)
				if (a[i] == "=" || a[i] == ">" || a[i].Equals("doesnotcontain", StringComparison.OrdinalIgnoreCase))
					op = i;
			if (op < 0)
			{
				Print("ERROR: if: no operator");
				return false;
			}
			string left = string.Join(" ", a.GetRange(0, op).ToArray());
			string right = string.Join(" ", a.GetRange(op + 1, end - op - 1).ToArray());
			if (a[op] == "=")
				return left == right;
			if (a[op] == ">")
			{
				double l, r;
				double.TryParse(left, out l);
				double.TryParse(right, out r);
				return l > r;
			}
			return left.IndexOf(right, StringComparison.OrdinalIgnoreCase) < 0;
		}

		//******************************************************************
		// setparam server: opens (creating if needed) the store and reads
		// store.index: <handle>\t<parent>\t<path>\t<name=value>... per line.
		//******************************************************************
		void OpenStore(string folder)
		{
			store = folder;
			Directory.CreateDirectory(store);
			current = RootHandle;
			items.Clear();
			StoreItem root = new StoreItem { Handle = RootHandle, Parent = "", Path = "" };
			root.Props["title"] = new DirectoryInfo(store).Name;
			items.Add(root);
			string f = Path.Combine(store, "store.index");
			if (!File.Exists(f))
				return;
			foreach (string l in File.ReadAllLines(f, Encoding.UTF8))
			{
				string[] parts = l.Split('\t');
				if (parts.Length < 3)
					continue;
				StoreItem it = new StoreItem { Handle = parts[0], Parent = parts[1], Path = parts[2] };
				for (int i = 3; i < parts.Length; i++)
					if (parts[i].IndexOf('=') > 0)
						it.Props[parts[i].Substring(0, parts[i].IndexOf('='))] = parts[i].Substring(parts[i].IndexOf('=') + 1);
				items.Add(it);
			}
		}

		void SaveIndex()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < items.Count; i++)
			{
				sb.Append(items[i].Handle).Append('\t').Append(items[i].Parent).Append('\t').Append(items[i].Path);
				foreach (DictionaryEntry p in items[i].Props)
					sb.Append('\t').Append(p.Key).Append('=').Append(p.Value);
				sb.Append('\n');
			}
			File.WriteAllText(Path.Combine(store, "store.index"), sb.ToString(), new UTF8Encoding(false));
		}

		// Finds an object by handle, any case.
		StoreItem Find(string handle)
		{
			foreach (StoreItem it in items)
				if (it.Handle.Equals(handle, StringComparison.OrdinalIgnoreCase))
					return it;
			return null;
		}

		// A collection handle, or the title of a collection inside the current one.
		StoreItem FindCollection(string x)
		{
			StoreItem it = Find(x);
			if (it == null)
				foreach (StoreItem c in items)
					if (c.Parent == current && !c.IsFile && (string)c.Props["title"] == x)
						return c;
			return (it != null && !it.IsFile) ? it : null;
		}

		string FullPath(StoreItem it)
		{
			return it.Path.Length == 0 ? store : Path.Combine(store, it.Path);
		}

		int NextNumber()
		{
			int max = 1, n;
			foreach (StoreItem it in items)
				if (int.TryParse(it.Handle.Substring(it.Handle.IndexOf('-') + 1), out n))
					max = Math.Max(max, n);
			return max + 1;
		}

		//******************************************************************
		// Adds a new object under the current collection, at a free path in
		// its folder: name, else name~2, name~3... before the extension.
		//******************************************************************
		StoreItem Add(string kind, string title, out int n)
		{
			StoreItem parent = Find(current);
			string name = title.Replace('/', '_').Replace('\\', '_'), rel = name, p;
			for (int k = 2; ; k++)
			{
				p = parent.Path.Length == 0 ? rel : parent.Path + "/" + rel;
				bool used = p == "store.index" || File.Exists(Path.Combine(store, p)) || Directory.Exists(Path.Combine(store, p));
				foreach (StoreItem it in items)
					used = used || it.Path == p;
				if (!used)
					break;
				rel = Path.GetFileNameWithoutExtension(name) + "~" + k + Path.GetExtension(name);
			}
			n = NextNumber();
			StoreItem item = new StoreItem { Handle = kind + "-" + n, Parent = parent.Handle, Path = p };
			item.Props["title"] = title;
			items.Add(item);
			return item;
		}

		void Cd(string x)
		{
			StoreItem c = FindCollection(x);
			if (c != null)
				current = c.Handle;
			Status(c == null ? 1 : 0, "cd: no collection " + x);
		}

		// dir [title]: DSItemCount and DSItem-1..n are the children's handles.
		void Dir(string title)
		{
			StoreItem c = title.Length == 0 ? Find(current) : FindCollection(title);
			int count = 0;
			foreach (StoreItem it in items)
				if (c != null && it.Parent == c.Handle)
					vars["DSItem-" + (++count)] = it.Handle;
			vars["DSItemCount"] = count.ToString();
			Status(c == null ? 1 : 0, "dir: no collection " + title);
		}

		void GetProps(string handle)
		{
			StoreItem it = Find(handle);
			if (it != null)
				foreach (DictionaryEntry p in it.Props)
					vars[(string)p.Key] = (string)p.Value;
			Status(it == null ? 1 : 0, "getprops: no object " + handle);
		}

		void MkDir(string title)
		{
			if (store == null || title.Length == 0)
			{
				Status(1, "mkdir: no store or no title");
				return;
			}
			int n;
			Directory.CreateDirectory(FullPath(Add("Collection", title, out n)));
			SaveIndex();
			vars["DSHandle"] = n.ToString();
			Status(0, "");
		}

		//******************************************************************
		// put (handle null): a new file titled by its file name. newversion:
		// the current content is kept as <path>.v<version>, then replaced.
		//******************************************************************
		void Put(string file, string handle)
		{
			string local = Path.IsPathRooted(file) ? file : Path.Combine(localDir, file);
			StoreItem it = handle == null ? null : Find(handle);
			vars["DSHandle"] = "";
			if (store == null || (handle != null && (it == null || !it.IsFile)))
			{
				Status(1, (handle == null ? "put" : "newversion") + ": no store or no file object " + handle);
				return;
			}
			if (!File.Exists(local))
			{
				Status(1, (handle == null ? "put" : "newversion") + ": local file not found: " + local);
				return;
			}
			int n, k;
			if (it == null)
			{
				// The title is the file name without any folder part, '\' or '/'.
				it = Add("File", file.Substring(file.LastIndexOfAny(new char[] { '/', '\\' }) + 1), out n);
				it.Props["version"] = "1";
			}
			else
			{
				if (!int.TryParse((string)it.Props["version"], out k))
					k = 1;
				string kept = FullPath(it) + ".v" + k;
				if (File.Exists(kept))
					File.Delete(kept);
				if (File.Exists(FullPath(it)))
					File.Move(FullPath(it), kept);
				it.Props["version"] = (k + 1).ToString();
				n = int.Parse(it.Handle.Substring(5));
			}
			File.Copy(local, FullPath(it));
			SaveIndex();
			vars["DSHandle"] = n.ToString();
			Status(0, "");
		}

		void SetProps(string handle, string nameValue)
		{
			StoreItem it = Find(handle);
			int eq = nameValue.IndexOf('=');
			if (it != null && it.Handle != RootHandle && eq > 0)
			{
				it.Props[nameValue.Substring(0, eq)] = nameValue.Substring(eq + 1).Replace('\t', ' ');
				SaveIndex();
			}
			Status(it != null && it.Handle != RootHandle && eq > 0 ? 0 : 1, "setprops: bad object or property: " + handle + " " + nameValue);
		}
	}
}
