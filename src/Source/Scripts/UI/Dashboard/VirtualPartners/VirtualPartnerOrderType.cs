/*
 * Key for sorting virtual partners: Name, which is the default value 0, or Time.
 */
namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public enum VirtualPartnerOrderType
	{
		Name,
		Time
	}
}
