/*
 * Runs a script under debugger control, handing out one line at a time and blocking between
 * commands. The script thread calls GetNextScript, which reads the instruction pointer from
 * ModuleInterface.Debugger. The debugger's thread sends commands through the nested event class,
 * which writes the shared mode and signals an AutoResetEvent. A command is accepted only while the
 * engine is PENDING.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Autodesk.Inventor.UiaIDE.SCRIPT
{
	public class ScriptEngine
	{
		private string _scriptFile;

		private EInstructMode _InstructMode;

		private DateTime _ScriptFileTimeStamp = DateTime.Now;

		public static ScriptEngine x
		{
			get
			{
				return ScriptEngine._x;
			}
		}

		/// <summary>
		/// Returns false when no debugger is registered. The file is reloaded and reparsed only if
		/// its name or timestamp differs from the cached ScriptFile. The pointer is reset to the
		/// first executable line on every call.
		/// </summary>
		public bool Initialize(string scriptFile)
		{
            IIDEInterface debugger = ModuleInterface.Debugger;
            if (debugger == null)
			{
				return false;
			}
			else
			{
				debugger.Initialize();
				ModuleInterface.DebuggerEvent = new ScriptEngine.IDEThreadDebuggerEvent(this);
				if (!this._IsSameScriptFile(scriptFile))
				{
					debugger.LoadFile(scriptFile);
					debugger.ConnectSource(ScriptCodeParser.ParseFile(scriptFile));
				}
				debugger.SetIPToFirstExecutable();
				return true;
			}
		}

		private bool _IsSameScriptFile(string scriptFile)
		{
			// Names compare case-insensitively, so the same path in a different casing counts as
			// the same file if its write time is unchanged.
			return string.Equals(scriptFile, this._scriptFile, StringComparison.OrdinalIgnoreCase) && this._GetScriptFileTimeStamp(scriptFile) == this._ScriptFileTimeStamp;
		}

		public string ScriptFile
		{
			get
			{
				return this._scriptFile;
			}
			set
			{
				if (!string.Equals(this._scriptFile, value, StringComparison.OrdinalIgnoreCase))
				{
					lock (this)
					{
						this._scriptFile = value;
						this._ScriptFileTimeStamp = this._GetScriptFileTimeStamp(this._scriptFile);
					}
				}
			}
		}

		private DateTime _GetScriptFileTimeStamp(string path)
		{
			try
			{
				if (System.IO.File.Exists(path))
				{
					return System.IO.File.GetLastWriteTime(path);
				}
			}
			catch
			{
			}
			// A missing or unreadable file yields the current time, which changes between calls,
			// so such a file is in practice never seen as unchanged.
			return DateTime.Now;
		}

		public Tuple<ECodeLineType, string, int> GetNextScript()
		{
			// This flag is set after a wait so that a breakpoint on the line just resumed from
			// does not stop the engine again. For example, RUN reaches a breakpoint and the mode
			// becomes PENDING, so the recursive call waits. Run then sets RUN and signals, resumed
			// is true, and the line is returned.
			bool resumed = false;
			if (this.InstructMode == EInstructMode.PENDING)
			{
				ModuleInterface.Debugger.OnWaitingInstructions();
				this._Instructed.WaitOne();
				resumed = true;
			}
			switch (this.InstructMode)
			{
			case EInstructMode.RUN:
				{
					ICodeLineSetting setting = ModuleInterface.Debugger.GetIPSetting();
					if (setting != null && setting.HasBreakPoint && !resumed)
					{
						this._InventorThread_SetToPending(EInstructMode.PENDING);
						// The recursion waits for an instruction and then re-enters with resumed
						// set, so it goes at most one level deep per breakpoint.
						return this.GetNextScript();
					}
					ScriptSource scriptSource = ModuleInterface.Debugger.GetIP() as ScriptSource;
					if (scriptSource != null)
					{
						return new Tuple<ECodeLineType, string, int>(scriptSource.CodeLineType, scriptSource.Code, scriptSource.Index);
					}
					// A pointer that is not a ScriptSource ends the run: EOF is returned and the
					// next call waits.
					this._InventorThread_SetToPending(EInstructMode.PENDING);
					return new Tuple<ECodeLineType, string, int>(ECodeLineType.EOF, null, 0);
				}
			case EInstructMode.STEP:
				{
					// Going pending before returning makes the next call wait, so each step yields
					// one line.
					this._InventorThread_SetToPending(EInstructMode.PENDING);
					ScriptSource scriptSource = ModuleInterface.Debugger.GetIP() as ScriptSource;
					if (scriptSource != null)
					{
						return new Tuple<ECodeLineType, string, int>(scriptSource.CodeLineType, scriptSource.Code, scriptSource.Index);
					}
					this._InventorThread_SetToPending(EInstructMode.PENDING);
					return new Tuple<ECodeLineType, string, int>(ECodeLineType.EOF, null, 0);
				}
			case EInstructMode.RESTART:
				this._InventorThread_SetToPending(EInstructMode.PENDING);
				return new Tuple<ECodeLineType, string, int>(ECodeLineType.RESTART, null, 0);
			case EInstructMode.ABORT:
				this._InventorThread_SetToPending(EInstructMode.PENDING);
				return new Tuple<ECodeLineType, string, int>(ECodeLineType.EOF, null, 0);
			}
			this._InventorThread_SetToPending(EInstructMode.PENDING);
			return new Tuple<ECodeLineType, string, int>(ECodeLineType.EOF, null, 0);
		}

		public void OnScriptEngineAbortOnLast()
		{
            ModuleInterface.Debugger.OnScriptEngineAbortOnLast();
		}

		private EInstructMode InstructMode
		{
			get
			{
				return this._InstructMode;
			}
			set
			{
				if (this._InstructMode == value)
				{
					return;
				}
				lock (this)
				{
					this._InstructMode = value;
				}
			}
		}

		private AutoResetEvent _Instructed = new AutoResetEvent(false);

		private void _InventorThread_SetToPending(EInstructMode mode)
		{
			if (mode != EInstructMode.PENDING)
			{
				return;
			}
			this.InstructMode = mode;
		}

		private static ScriptEngine _x = new ScriptEngine();

		private class IDEThreadDebuggerEvent : IIDEEventInterface
		{
			public IDEThreadDebuggerEvent(ScriptEngine engine)
			{
				this._Engine = engine;
			}

			public bool CanActivateApplicationWindow
			{
				get
				{
					return false;
				}
			}

			public object MoveIPTo(object source)
			{
				return source;
			}

			public void Run()
			{
				this._NotifyInstructMode(EInstructMode.RUN);
			}

			public void StepInto()
			{
				this._NotifyInstructMode(EInstructMode.STEP);
			}

			public void Restart()
			{
				this._NotifyInstructMode(EInstructMode.RESTART);
			}

			public void Terminate()
			{
				this._NotifyInstructMode(EInstructMode.ABORT);
			}

			private void _NotifyInstructMode(EInstructMode mode)
			{
				if (mode == EInstructMode.PENDING)
				{
					return;
				}
				// Commands that arrive while the engine is busy are dropped, not queued, so a
				// Terminate during RUN has no effect until the engine next waits.
				if (this._Engine.InstructMode != EInstructMode.PENDING)
				{
					return;
				}
				// The mode is written before Set so that the released thread reads the new
				// command.
				this._Engine.InstructMode = mode;
				this._Engine._Instructed.Set();
			}

			private ScriptEngine _Engine;
		}
	}
}
