/*
 * Debugger UI contract that the engine drives: initialize, load a file, and attach parsed lines
 * keyed by integer. It also moves and queries the instruction pointer and reports waiting, errors
 * and completion.
 */
using System.Collections.Generic;

namespace Autodesk.Inventor.UiaIDE
{
	public interface IIDEInterface
	{
		void Initialize();

		void LoadFile(string filePath);

		void ConnectSource(SortedDictionary<int, object> lineInfo);

		ICodeLineSetting GetDebuggerSetting(object source);

		ICodeLineSetting GetIPSetting();

		void SetIP(object source);

		void SetIPToFirstExecutable();

		object GetIP();

		void OnWaitingInstructions();

		void OnError(object source);

		void OnScriptEngineAbortOnLast();

		void OnDone();
	}
}
