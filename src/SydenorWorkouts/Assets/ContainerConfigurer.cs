/*
 * Sets the Mapbox configuration JSON. It adds nothing to the container.
 */
using Caliburn.Micro;
using Mapbox.Unity;
using Sydenor.Backend.Settings;

namespace Sydenor
{
	class ContainerConfigurer : ContainerConfigurerBase
	{
		public override void Configure(SimpleContainer container)
		{
			MapboxAccess.ConfigurationJSON = MapBoxConfiguration.Config;
		}
	}
}
