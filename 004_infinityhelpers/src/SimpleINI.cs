/*
 * Reads an INI file into a map of section to key to value and answers lookups from it. A missing
 * file leaves the map empty, so every lookup returns null. Lines that match neither a section nor
 * a key=value form are skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace infinity.helpers
{
	public class SimpleINI
	{
		private Dictionary<string, Dictionary<string, string>> data = new Dictionary<string, Dictionary<string, string>>();

		private readonly Regex SECTION_REGEX = new Regex(@"\[(.*)\]"), VALUE_REGEX = new Regex(@"(.*?)=(.*)");

		public SimpleINI(string inifile)
		{

			if (!File.Exists(inifile))
				return;

			IEnumerable<string> lines = File.ReadLines(inifile);
			Match 
				section,
				value;
			string currentsection = "";

			while (lines.Any())
			{
				string line = lines.First();   lines = lines.Skip(1);

				if ((section = SECTION_REGEX.Match(line)).Success)
				{
					currentsection = section.Groups[1].Value;
					// A repeated section header replaces that section's earlier keys.
					data[currentsection] = new Dictionary<string, string>();
				}
				else if ((value = VALUE_REGEX.Match(line)).Success)
				{
					// Keys that appear before any section header go under the empty-string
					// section.
					if (!data.ContainsKey(currentsection))
						data[currentsection] = new Dictionary<string, string>();
					// The lazy key group splits at the first '=', so "a=b=c" gives key "a" and
					// value "b=c"; no whitespace is trimmed.
					data[currentsection][value.Groups[1].Value] = value.Groups[2].Value;
				}
			}
		}

		/// <summary>
		/// Returns null when the section or the key is missing.
		/// </summary>
		public string TryGetValue(string section, string key)
		{
			if (!data.ContainsKey(section))
				return null;
			if (data[section]?.ContainsKey(key) == false)
				return null;
			return data[section]?[key];
		}
	}
}
