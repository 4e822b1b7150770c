/*
 * Platform categories: Mobile, Desktop and TvOS, numbered 0 to 2.
 */
namespace PeldaRia.UI
{
	public enum PlatformType
	{
		Mobile,
		Desktop,
		TvOS
	}
}
