using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Navigation
{
    /// <summary>
    /// Containers of a <see cref="UINavigation"/>, one for each node type.
    /// </summary>
    public class UINavigationContainerCache
    {
        private readonly Dictionary<string, UINavigationContainer> containers = new Dictionary<string, UINavigationContainer>();

        /// <summary>
        /// Gets the container for the node's type, created under the parent the first time.
        /// </summary>
        public UINavigationContainer GetContainer(Node node, Transform parent)
        {
            var key = node.Type ?? string.Empty;
            if (!containers.TryGetValue(key, out var container) || container == null)
            {
                container = UIRect.Create<UINavigationContainerDefault>(parent);
                containers[key] = container;
            }

            return container;
        }

        /// <summary>
        /// Hides every container.
        /// </summary>
        public void HideCachedContainers()
        {
            foreach (var container in containers.Values)
            {
                if (container != null)
                {
                    container.Active = false;
                }
            }
        }
    }
}
