using System.Collections.Generic;
using System.Threading;
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor
{
    /// <summary>
    /// Caliburn bootstrapper for Unity: creates the container, lets the subclass and its configurers fill it,
    /// points <see cref="IoC"/> at it and runs <see cref="Execute"/>'s UI-thread work on the Unity main thread.
    /// </summary>
    public abstract class UnityBootstrapperBase
    {
        private readonly List<ContainerConfigurerBase> configurers = new List<ContainerConfigurerBase>();

        /// <summary>
        /// Call on the main thread.
        /// </summary>
        public void Initialize()
        {
            SynchronizationContext mainThreadContext = SynchronizationContext.Current;
            if (mainThreadContext != null)
            {
                Execute.SetUIThreadMarshaller(action => mainThreadContext.Post(_ => action(), null));
            }

            var container = new SimpleContainer();
            container.Instance(container);

            IoC.GetInstance = container.GetInstance;
            IoC.GetAllInstances = container.GetAllInstances;
            IoC.BuildUp = container.BuildUp;

            Configure(container);

            Application.quitting += () => Quitting(container);
        }

        public void AddConfigurer(ContainerConfigurerBase configurer)
        {
            configurers.Add(configurer);
        }

        public virtual void Configure(SimpleContainer container)
        {
            foreach (ContainerConfigurerBase configurer in configurers)
            {
                configurer.Configure(container);
            }
        }

        public virtual void Quitting(SimpleContainer container)
        {
        }
    }
}
