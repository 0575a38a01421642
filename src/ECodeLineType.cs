/*
 * Kinds of script line; RESTART is -2, which makes EOF -1 and SCRIPT 0.
 */
namespace Autodesk.Inventor.UiaIDE
{
	public enum ECodeLineType
	{
		RESTART = -2,
		EOF,
		SCRIPT,
		SCRIPT_BLOCK,
		COMMENT,
		WORKFLOW,
		EMPTY
	}
}
