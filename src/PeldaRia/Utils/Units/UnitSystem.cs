/*
 * Measurement system choice: Metric is value 0 and the default; English is the other.
 */
namespace PeldaRia.Utils.Units
{
	public enum UnitSystem
	{
		Metric,
		English
	}
}
