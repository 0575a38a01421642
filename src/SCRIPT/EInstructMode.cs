/*
 * Engine modes; in PENDING the script thread waits for the next command.
 */
namespace Autodesk.Inventor.UiaIDE.SCRIPT
{
	internal enum EInstructMode
	{
		PENDING,
		RUN,
		STEP,
		RESTART,
		ABORT
	}
}
