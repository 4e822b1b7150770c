/*
 * Chooses between fixed and floating decimal places when formatting numbers.
 */
namespace PeldaRia.Utils.Formatters
{
	public enum DecimalPlacesFormat
	{
		Fixed,
		Floating
	}
}
