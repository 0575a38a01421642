/*
 * Parser contract that decides breakpoint eligibility and maps a source object to a line.
 */
using System.Collections.Generic;

namespace Autodesk.Inventor.UiaIDE
{
	internal interface ICodeParser
	{
		bool CanToggleBreakPoint(CodeLine line);

		CodeLine SetIP(object source, IEnumerable<CodeLine> code);
	}
}
