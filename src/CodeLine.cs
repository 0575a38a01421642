namespace Autodesk.Inventor.UiaIDE
{
	/// <summary>
	/// One line of code as ICodeParser sees it. Nothing implements ICodeParser yet, so it carries
	/// no members.
	/// </summary>
	internal class CodeLine
	{
	}
}
