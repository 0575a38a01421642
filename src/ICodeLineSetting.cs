/*
 * A per-line debugger setting that reports the line's kind and whether it has a breakpoint.
 */
namespace Autodesk.Inventor.UiaIDE
{
	public interface ICodeLineSetting : ITypedSourceObject
	{
		bool HasBreakPoint
		{
			get;
		}
	}
}
