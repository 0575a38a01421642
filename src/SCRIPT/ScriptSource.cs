namespace Autodesk.Inventor.UiaIDE.SCRIPT
{
	/// <summary>
	/// One entry of a parsed script: its kind, its code and its zero-based line index in the file.
	/// </summary>
	public class ScriptSource : ITypedSourceObject
	{
		public ScriptSource(ECodeLineType codeLineType, string code, int index)
		{
			this.CodeLineType = codeLineType;
			this.Code = code;
			this.Index = index;
		}

		public ECodeLineType CodeLineType
		{
			get;
		}

		public string Code
		{
			get;
		}

		public int Index
		{
			get;
		}
	}
}
