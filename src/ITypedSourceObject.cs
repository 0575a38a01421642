/*
 * Any source object that can report which kind of code line it is.
 */
namespace Autodesk.Inventor.UiaIDE
{
	public interface ITypedSourceObject
	{
		ECodeLineType CodeLineType
		{
			get;
		}
	}
}
