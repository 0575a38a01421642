/*
 * xUnit tests drive the shared script engine through a fake debugger. Each test writes a temporary
 * .tf file, registers a TestDebugger in ModuleInterface.Debugger and calls Initialize. Every
 * GetNextScript call then runs on a pool thread, so the test thread can wait for
 * OnWaitingInstructions and send StepInto, Run, Restart or Terminate through
 * ModuleInterface.DebuggerEvent. AssertWaits has to come before each command, so that the command
 * arrives while the call is blocked. The expected indices follow from TestDebugger's own IP and
 * breakpoint bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Inventor.UiaIDE;
using Autodesk.Inventor.UiaIDE.SCRIPT;
using Xunit;

namespace ScriptDebugger.Tests
{
	/// <summary>
	/// One class, because ScriptEngine.x is shared; each test leaves the engine waiting.
	/// </summary>
	public class ScriptEngineTests
	{
		private const int Timeout = 5000;

		private const string Script = "// comment\n\nfirst\n{\n  a\n  b\n}\nplay.UIC\nlast\n";

		[Fact]
		public void InitializeLoadsOnlyANewOrChangedFile()
		{
			string path = this.WriteScript(ScriptEngineTests.Script);
			ModuleInterface.Debugger = null;
			// With no debugger registered, Initialize is expected to refuse and return false.
			Assert.False(ScriptEngine.x.Initialize(path));

			TestDebugger debugger = this.Register();
			Assert.True(ScriptEngine.x.Initialize(path));
			Assert.Equal(new[] { path }, debugger.Loaded);
			// Key 2 is the first executable entry, because 0 is a comment and 1 is empty.
			Assert.Equal(2, debugger.IP);

			ScriptEngine.x.ScriptFile = path;
			// GetIP moves the IP from 2 to 3. The later check of 2 therefore shows that Initialize
			// resets the IP even when it loads nothing.
			debugger.GetIP();
			Assert.True(ScriptEngine.x.Initialize(path));
			Assert.Single(debugger.Loaded);
			Assert.Equal(2, debugger.IP);

			File.WriteAllText(path, "only\n");
			// Moving the write time a minute ahead makes it differ from the time seen at the first
			// load, so the rewritten file counts as changed.
			File.SetLastWriteTime(path, DateTime.Now.AddMinutes(1));
			ScriptEngine.x.Initialize(path);
			Assert.Equal(2, debugger.Loaded.Count);
			// The new file has the single entry "only", at key 0.
			Assert.Equal(0, debugger.IP);
		}

		[Fact]
		public void ParsingGivesOneEntryPerKindAndOneForABlock()
		{
			TestDebugger debugger = this.Load(ScriptEngineTests.Script);
			string[] entries = debugger.Source.Values.Cast<ScriptSource>().Select(s => s.Index + " " + s.CodeLineType + " " + s.Code).ToArray();
			Assert.Equal(new[] { "0 COMMENT // comment", "1 EMPTY ", "2 SCRIPT first", "3 SCRIPT_BLOCK a\nb", "7 WORKFLOW play.UIC", "8 SCRIPT last" }, entries);
			// Every key equals its entry's Index, which is what GetIP and SetIP rely on.
			Assert.Equal(debugger.Source.Keys, debugger.Source.Values.Cast<ScriptSource>().Select(s => s.Index));
		}

		[Fact]
		public void StepHandsOutOneEntryThenWaitsAgain()
		{
			TestDebugger debugger = this.Load(ScriptEngineTests.Script);
			Task<Tuple<ECodeLineType, string, int>> next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.StepInto();
			Assert.Equal(Tuple.Create(ECodeLineType.SCRIPT, "first", 2), this.Take(next));

			next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.Terminate();
			this.Take(next);
		}

		[Fact]
		public void RunPausesOnceAtABreakPointAndEndsWithEof()
		{
			TestDebugger debugger = this.Load(ScriptEngineTests.Script);
			// Run starts at 2 and passes 3 without pausing, then waits again before 7. The second
			// Run hands out 7 without pausing there a second time.
			debugger.BreakPoints.Add(7);
			Task<Tuple<ECodeLineType, string, int>> next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.Run();
			Assert.Equal(2, this.Take(next).Item3);
			Assert.Equal(3, this.Take(this.Next()).Item3);

			next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.Run();
			Assert.Equal(Tuple.Create(ECodeLineType.WORKFLOW, "play.UIC", 7), this.Take(next));
			Assert.Equal(8, this.Take(this.Next()).Item3);
			Assert.Equal(ECodeLineType.EOF, this.Take(this.Next()).Item1);
			// A count of zero means that OnWaitingInstructions was not called again after the end
			// was reached.
			Assert.Equal(0, debugger.Waiting.CurrentCount);
		}

		[Fact]
		public void RestartTerminateAndIgnoredCommands()
		{
			TestDebugger debugger = this.Load(ScriptEngineTests.Script);
			Task<Tuple<ECodeLineType, string, int>> next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.Restart();
			Assert.Equal(ECodeLineType.RESTART, this.Take(next).Item1);

			// A RESTART result is answered by calling Initialize again, as Program.RunScript does.
			Assert.True(ScriptEngine.x.Initialize(debugger.Path));
			next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.Run();
			Assert.Equal(2, this.Take(next).Item3);
			// Running, not waiting: this Terminate is ignored and the run goes on.
			ModuleInterface.DebuggerEvent.Terminate();
			Assert.Equal(3, this.Take(this.Next()).Item3);
			Assert.Equal(7, this.Take(this.Next()).Item3);
			Assert.Equal(8, this.Take(this.Next()).Item3);
			Assert.Equal(ECodeLineType.EOF, this.Take(this.Next()).Item1);

			// After EOF the IP is -1. Setting it back to key 2 makes the next call wait again, and
			// Terminate while waiting yields EOF with null code and 0.
			debugger.SetIPToFirstExecutable();
			next = this.Next();
			this.AssertWaits(debugger, next);
			ModuleInterface.DebuggerEvent.Terminate();
			Assert.Equal(Tuple.Create(ECodeLineType.EOF, (string)null, 0), this.Take(next));
			Assert.Equal(0, debugger.Waiting.CurrentCount);
		}

		[Fact]
		public void AbortOnLastReachesTheDebugger()
		{
			TestDebugger debugger = this.Register();
			ScriptEngine.x.OnScriptEngineAbortOnLast();
			Assert.Equal(1, debugger.AbortsOnLast);
		}

		private string WriteScript(string text)
		{
			// A fresh GUID name keeps tests from sharing a file.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tf");
			File.WriteAllText(path, text);
			return path;
		}

		private TestDebugger Register()
		{
			TestDebugger debugger = new TestDebugger();
			ModuleInterface.Debugger = debugger;
			return debugger;
		}

		private TestDebugger Load(string text)
		{
			TestDebugger debugger = this.Register();
			debugger.Path = this.WriteScript(text);
			Assert.True(ScriptEngine.x.Initialize(debugger.Path));
			return debugger;
		}

		/// <summary>
		/// The script thread's part: one GetNextScript call on a second thread.
		/// </summary>
		private Task<Tuple<ECodeLineType, string, int>> Next()
		{
			// The call runs on another thread because it blocks until a command arrives.
			return Task.Run(() => ScriptEngine.x.GetNextScript());
		}

		private void AssertWaits(TestDebugger debugger, Task<Tuple<ECodeLineType, string, int>> next)
		{
			Assert.True(debugger.Waiting.Wait(ScriptEngineTests.Timeout), "the engine did not call OnWaitingInstructions");
			// The 100 ms check proves the call is still blocked when the command is sent.
			Assert.False(next.Wait(100), "GetNextScript did not wait");
		}

		private Tuple<ECodeLineType, string, int> Take(Task<Tuple<ECodeLineType, string, int>> next)
		{
			Assert.True(next.Wait(ScriptEngineTests.Timeout), "GetNextScript did not return");
			return next.Result;
		}

		/// <summary>
		/// The caller's debugger: the IP is the key of an entry, -1 past the end.
		/// </summary>
		private class TestDebugger : IIDEInterface
		{
			public string Path;

			public List<string> Loaded = new List<string>();

			public SortedDictionary<int, object> Source;

			public int IP = -1;

			public HashSet<int> BreakPoints = new HashSet<int>();

			/// <summary>
			/// A semaphore counts releases, so a signal sent before the test starts waiting is not
			/// lost.
			/// </summary>
			public SemaphoreSlim Waiting = new SemaphoreSlim(0);

			public int AbortsOnLast;

			public void Initialize()
			{
			}

			public void LoadFile(string filePath)
			{
				this.Loaded.Add(filePath);
			}

			public void ConnectSource(SortedDictionary<int, object> lineInfo)
			{
				this.Source = lineInfo;
			}

			public ICodeLineSetting GetDebuggerSetting(object source)
			{
				ScriptSource script = (ScriptSource)source;
				return new Setting(script.CodeLineType, this.BreakPoints.Contains(script.Index));
			}

			public ICodeLineSetting GetIPSetting()
			{
				// Past the end there is no entry, so the setting is null.
				return this.IP < 0 ? null : this.GetDebuggerSetting(this.Source[this.IP]);
			}

			public void SetIP(object source)
			{
				this.IP = ((ScriptSource)source).Index;
			}

			public void SetIPToFirstExecutable()
			{
				this.IP = this.NextExecutable(-1);
			}

			public object GetIP()
			{
				if (this.IP < 0)
				{
					return null;
				}
				object source = this.Source[this.IP];
				this.IP = this.NextExecutable(this.IP);
				return source;
			}

			/// <summary>
			/// SortedDictionary yields entries in ascending key order. The first index above after
			/// that is neither a comment nor empty is returned, so after 3 the result is 7, and
			/// after 8 it is -1.
			/// </summary>
			private int NextExecutable(int after)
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
				this.Waiting.Release();
			}

			public void OnError(object source)
			{
			}

			public void OnScriptEngineAbortOnLast()
			{
				this.AbortsOnLast++;
			}

			public void OnDone()
			{
			}
		}

		private class Setting : ICodeLineSetting
		{
			public Setting(ECodeLineType codeLineType, bool hasBreakPoint)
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
}
