/*
 * Stores a directory path and, in the constructor, reads .svn/entries beneath it as UTF-8 text
 * split on '\n'.
 */
using System;
using System.IO;
using System.Text;

namespace prirolor
{
	class SvnDirectory
	{
		string path;

		public SvnDirectory(string path)
		{
			this.path = path;
			string dir = Path.Combine(path, ".svn");
			string file = Path.Combine(dir, "entries");
			var lines = File.ReadAllText(file, Encoding.UTF8).Split('\n');
		}
	}
}
