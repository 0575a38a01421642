using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.Inventor.UiaIDE.SCRIPT
{
	/// <summary>
	/// Turns a .tf file into ScriptSource entries keyed by their zero-based line index.
	/// </summary>
	internal static class ScriptCodeParser
	{
		/// <summary>
		/// A line that is exactly "{" opens a block that the next line that is exactly "}" closes,
		/// or else the end of the file. The block is one SCRIPT_BLOCK entry keyed at its "{" line,
		/// so the lines inside and the "}" get no keys of their own.
		/// </summary>
		public static SortedDictionary<int, object> ParseFile(string scriptFile)
		{
			string[] lines = File.ReadAllLines(scriptFile);
			SortedDictionary<int, object> result = new SortedDictionary<int, object>();
			for (int index = 0; index < lines.Length; index++)
			{
				string line = lines[index].Trim();
				if (line.Length == 0)
				{
					result.Add(index, new ScriptSource(ECodeLineType.EMPTY, string.Empty, index));
				}
				else if (line.StartsWith("//", StringComparison.Ordinal))
				{
					result.Add(index, new ScriptSource(ECodeLineType.COMMENT, line, index));
				}
				else if (line == "{")
				{
					List<string> block = new List<string>();
					int end = index + 1;
					while (end < lines.Length && lines[end].Trim() != "}")
					{
						block.Add(lines[end].Trim());
						end++;
					}
					result.Add(index, new ScriptSource(ECodeLineType.SCRIPT_BLOCK, string.Join("\n", block), index));
					index = end;
				}
				else if (line.EndsWith(SupportedFileExtensions.UIA, StringComparison.OrdinalIgnoreCase))
				{
					result.Add(index, new ScriptSource(ECodeLineType.WORKFLOW, line, index));
				}
				else
				{
					result.Add(index, new ScriptSource(ECodeLineType.SCRIPT, line, index));
				}
			}
			return result;
		}
	}
}
