/*
 * Contract for handling an escape action, with a flag that can block it.
 */
namespace PeldaRia.UI.Events
{
	public interface IEscapeHandler
	{
		bool BlockEscape { get; }
		void OnEscape();
	}
}
