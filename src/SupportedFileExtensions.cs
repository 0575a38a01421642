/*
 * Extension constants for script and UIA files.
 */
namespace Autodesk.Inventor.UiaIDE
{
	internal static class SupportedFileExtensions
	{
		public const string SCRIPT = ".tf";
        public const string UIA = ".uic";
	}
}
