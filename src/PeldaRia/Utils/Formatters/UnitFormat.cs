/*
 * Two unit format styles, with Style1 as value 0 and the default.
 */
namespace PeldaRia.Utils.Formatters
{
	public enum UnitFormat
	{
		Style1,
		Style2
	}
}
