/*
 * Typeface kind: Proportional, which is the default, or Monospaced.
 */
namespace Sydenor.UI
{
	public enum FontTypeFace
	{
		Proportional,
		Monospaced
	}
}
