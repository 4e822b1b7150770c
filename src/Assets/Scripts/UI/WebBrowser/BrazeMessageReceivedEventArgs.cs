/*
 * Carries the raw JSON string that a Braze page sends back to Unity.
 */
using System;

namespace Sydenor.UI.WebBrowser
{
    public class BrazeMessageReceivedEventArgs: EventArgs
    {
        public string Json { get; set; }
    }
}
