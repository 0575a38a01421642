// The library's caller, in stand-in form: a console program that plays the debugger and the
// thread that executes the lines, so that a .tf script can be stepped, run, broken, moved and
// stopped from typed commands. Start: dotnet run --project example -- SCRIPT.tf
using System;
using System.Collections.Generic;
using System.Threading;
using Autodesk.Inventor.UiaIDE;
using Autodesk.Inventor.UiaIDE.SCRIPT;

namespace Example
{
	/// <summary>
	/// The main thread reads one command each time the engine waits; a second thread executes.
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			string path = args[0];
			ConsoleDebugger debugger = new ConsoleDebugger();
			ModuleInterface.Debugger = debugger;
			ScriptEngine.x.Initialize(path);
			ScriptEngine.x.ScriptFile = path;
			new Thread(() => Program.RunScript(path)).Start();
			while (WaitHandle.WaitAny(new WaitHandle[] { debugger.Waiting, debugger.Done }) == 0)
			{
				while (!Program.SendCommand(debugger, Console.ReadLine()))
				{
				}
			}
		}

		/// <summary>
		/// The thread that executes the lines: here it prints each entry it is handed.
		/// </summary>
		private static void RunScript(string path)
		{
			while (true)
			{
				Tuple<ECodeLineType, string, int> line = ScriptEngine.x.GetNextScript();
				if (line.Item1 == ECodeLineType.EOF)
				{
					ModuleInterface.Debugger.OnDone();
					return;
				}
				if (line.Item1 == ECodeLineType.RESTART)
				{
					ScriptEngine.x.Initialize(path);
					continue;
				}
				Console.WriteLine(line.Item3 + " " + line.Item1 + " " + line.Item2);
			}
		}

		/// <summary>
		/// Returns true once a command went to the engine, false when another must be read.
		/// </summary>
		private static bool SendCommand(ConsoleDebugger debugger, string command)
		{
			IIDEEventInterface events = ModuleInterface.DebuggerEvent;
			string[] words = (command ?? "stop").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			string verb = words.Length > 0 ? words[0] : string.Empty;
			int index;
			object source;
			if (words.Length == 1 && verb == "run")
			{
				events.Run();
			}
			else if (words.Length == 1 && verb == "step")
			{
				events.StepInto();
			}
			else if (words.Length == 1 && verb == "restart")
			{
				events.Restart();
			}
			else if (words.Length == 1 && verb == "stop")
			{
				events.Terminate();
			}
			else if (words.Length == 2 && (verb == "break" || verb == "goto") && int.TryParse(words[1], out index))
			{
				if (!debugger.Source.TryGetValue(index, out source))
				{
					Console.WriteLine("no entry " + words[1]);
				}
				else if (verb == "break")
				{
					debugger.ToggleBreakPoint(index);
				}
				else
				{
					ModuleInterface.Debugger.SetIP(events.MoveIPTo(source));
				}
				return false;
			}
			else
			{
				Console.WriteLine("unknown command: " + command);
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// The caller's debugger. The IP is the index of an entry, -1 past the end.
	/// </summary>
	internal class ConsoleDebugger : IIDEInterface
	{
		public AutoResetEvent Waiting = new AutoResetEvent(false);

		public ManualResetEvent Done = new ManualResetEvent(false);

		public SortedDictionary<int, object> Source;

		private HashSet<int> _BreakPoints = new HashSet<int>();

		private int _IP = -1;

		public void ToggleBreakPoint(int index)
		{
			if (!this._BreakPoints.Remove(index))
			{
				this._BreakPoints.Add(index);
			}
		}

		public void Initialize()
		{
		}

		public void LoadFile(string filePath)
		{
			Console.WriteLine("loaded " + filePath);
		}

		public void ConnectSource(SortedDictionary<int, object> lineInfo)
		{
			this.Source = lineInfo;
		}

		public ICodeLineSetting GetDebuggerSetting(object source)
		{
			ScriptSource script = (ScriptSource)source;
			return new BreakPointSetting(script.CodeLineType, this._BreakPoints.Contains(script.Index));
		}

		public ICodeLineSetting GetIPSetting()
		{
			return this._IP < 0 ? null : this.GetDebuggerSetting(this.Source[this._IP]);
		}

		public void SetIP(object source)
		{
			this._IP = ((ScriptSource)source).Index;
		}

		public void SetIPToFirstExecutable()
		{
			this._IP = this._NextExecutable(-1);
		}

		/// <summary>
		/// Hands out the entry at the IP and moves the IP to the next executable entry.
		/// </summary>
		public object GetIP()
		{
			if (this._IP < 0)
			{
				return null;
			}
			object source = this.Source[this._IP];
			this._IP = this._NextExecutable(this._IP);
			return source;
		}

		private int _NextExecutable(int after)
		{
			foreach (ScriptSource source in this.Source.Values)
			{
				if (source.Index > after && source.CodeLineType != ECodeLineType.COMMENT && source.CodeLineType != ECodeLineType.EMPTY)
				{
					return source.Index;
				}
			}
			return -1;
		}

		public void OnWaitingInstructions()
		{
			Console.WriteLine(this._IP < 0 ? "paused at end" : "paused at " + this._IP + ": " + ((ScriptSource)this.Source[this._IP]).Code);
			this.Waiting.Set();
		}

		public void OnError(object source)
		{
		}

		public void OnScriptEngineAbortOnLast()
		{
		}

		public void OnDone()
		{
			Console.WriteLine("done");
			this.Done.Set();
		}
	}

	/// <summary>
	/// What the engine reads of an entry to decide whether to pause.
	/// </summary>
	internal class BreakPointSetting : ICodeLineSetting
	{
		public BreakPointSetting(ECodeLineType codeLineType, bool hasBreakPoint)
		{
			this.CodeLineType = codeLineType;
			this.HasBreakPoint = hasBreakPoint;
		}

		public ECodeLineType CodeLineType
		{
			get;
		}

		public bool HasBreakPoint
		{
			get;
		}
	}
}
