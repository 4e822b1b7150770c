/*
 * Kinds of AR object, numbered from 0 in declaration order.
 */
namespace PeldaRia.AR
{
	public enum ARObjectType
	{
		Sign,
		Box,
		Sphere,
		SplitGate,
		FinishGate,
		Bariccade,
		Custom
	}
}
