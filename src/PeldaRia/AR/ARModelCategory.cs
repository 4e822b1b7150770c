/*
 * The values start at 1, so a default-initialized field holds no named category.
 */
namespace PeldaRia.AR
{
	public enum ARModelCategory
	{
		Body = 1,
		Helm = 2,
		Glasses = 3,
		Boots = 4,
        Bike = 5
	}
}
