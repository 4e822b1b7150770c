/*
 * Sort direction for virtual partners, with Ascending as value 0.
 */
namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public enum VirtualPartnerOrder
	{
		Ascending,
		Descending
	}
}
