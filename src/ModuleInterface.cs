namespace Autodesk.Inventor.UiaIDE
{
	/// <summary>
	/// Meeting point of the engine and its caller. The caller registers its debugger here, and
	/// the engine leaves here the sink that takes the user's commands.
	/// </summary>
	public static class ModuleInterface
	{
		/// <summary>
		/// The caller's debugger; null means none is registered.
		/// </summary>
		public static IIDEInterface Debugger
		{
			get;
			set;
		}

		/// <summary>
		/// Set by ScriptEngine.Initialize; the caller sends Run, StepInto, Restart, Terminate and
		/// MoveIPTo through it.
		/// </summary>
		public static IIDEEventInterface DebuggerEvent
		{
			get;
			set;
		}
	}
}
