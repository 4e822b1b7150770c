using Caliburn.Micro;
using Sydenor.Backend.Http;

namespace Sydenor.UI
{
    /// <summary>
    /// What the UI needs before its first screen: the cache of the images the views load by URL.
    /// </summary>
    public class ContainerConfigurer : ContainerConfigurerBase
    {
        public override void Configure(SimpleContainer container)
        {
            MediaCache.Init();
        }
    }
}
