/*
 * Commands the debugger UI sends to the engine: run, step, restart and terminate.
 */
namespace Autodesk.Inventor.UiaIDE
{
	public interface IIDEEventInterface
	{
		bool CanActivateApplicationWindow { get; }

		object MoveIPTo(object source);

		void Run();

		void StepInto();

		void Restart();

		void Terminate();
	}
}
