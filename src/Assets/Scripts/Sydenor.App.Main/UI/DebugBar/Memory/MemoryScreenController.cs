/*
 * Controller for the memory screen; in Awake it caches the MemoryScreenBase on the same
 * GameObject, and Start adds nothing beyond the base behavior.
 */
using Sydenor.UI.Common.Screens;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.DebugBar.Memory
{
    internal class MemoryScreenController : BaseScreenController
    {
        private MemoryScreenBase screen;

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<MemoryScreenBase>();
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
        }
    }
}
