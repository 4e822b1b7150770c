using Caliburn.Micro;

namespace Sydenor
{
    /// <summary>
    /// Registers one part of the application into the container; added by <see cref="UnityBootstrapperBase.AddConfigurer"/>.
    /// </summary>
    public abstract class ContainerConfigurerBase
    {
        /// <summary>
        /// Each configurer adds its own registrations to the container it is given.
        /// </summary>
        public abstract void Configure(SimpleContainer container);
    }
}
