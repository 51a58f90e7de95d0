/*
 * Keeps column widths keyed by an integer index in a text file of "key=width" lines. The file is
 * read lazily on first access and rewritten in full on every assignment.
 */
using System;
using SourceGrid2;

namespace MELMENEX.jaltaLor.UIControls
{
	/// <summary>
	/// Summary description for GridColWidths.
	/// </summary>
	public class GridColWidths
	{
		string fileName;
		SourceGrid2.Grid grid;
		System.Collections.Hashtable colWidths;

		public GridColWidths(string fileName, SourceGrid2.Grid grid)
		{
			this.fileName = fileName;
			this.grid = grid;
		}

		public System.Collections.Hashtable ColWidths
		{
			get 
			{
				if (colWidths == null) 
				{

					// Load runs only while the table is null, so the file is read once per
					// instance.
					Load();
				}
				return this.colWidths;
			}
		}

		private void Load()
		{
			try 
			{
				string path = System.IO.Path.GetTempPath() + "\\";
				using (System.IO.StreamReader s = new System.IO.StreamReader(new System.IO.FileStream(this.fileName, System.IO.FileMode.Open)))
				{
					System.Collections.Hashtable loaded = new System.Collections.Hashtable();
					string line;
					while ((line = s.ReadLine()) != null)
					{
						if (line.Length == 0)
							continue;
						string[] parts = line.Split('=');
						// Each non-empty line is split at '=' and both sides parsed with the
						// invariant culture, so "3=120" stores width 120 under key 3.
						int key = int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
						int width = int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
						loaded[key] = width;
					}
					this.colWidths = loaded;
				}
			} 
			catch(Exception) 
			{
				// A missing file or any malformed line leaves an empty table rather than failing.
				colWidths = new System.Collections.Hashtable();
			}


		}

		private void Save() 
		{
			string path = System.IO.Path.GetTempPath() + "\\";
			using (System.IO.StreamWriter s = new System.IO.StreamWriter(new System.IO.FileStream(fileName, System.IO.FileMode.Create)))
			{
				foreach (System.Collections.DictionaryEntry entry in colWidths)
				{
					s.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}={1}", entry.Key, entry.Value));
				}
			}
		}


		public int this[int index]
		{
			get
			{
				if (ColWidths.Contains(index)) // Else became out of sync at some point
					return (int)this.colWidths[index];
				// An index with no stored width reads as 0.
				return 0;
			}
			set
			{
				this.ColWidths[index] = value;
				// FileMode.Create truncates the file, so each assignment writes out every stored
				// width again.
				Save();
			}
		}
	}
}
