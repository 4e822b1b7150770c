/*
 * Keeps a list of IRefreshable objects in registration order and refreshes them one at a time in
 * Run, awaiting each before the next. An item that throws ObjectDisposedException or a
 * non-transient error is removed for good, while a transient error keeps it for the next Run.
 * Timeouts are always transient; HttpRequestException counts as transient only while the network
 * checker does not report Connected.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.NetworkChecking;
using PeldaRia.Logging;

namespace Sydenor.Backend.Refreshing
{
    public class Refreshables
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        private readonly INetworkCheckingManager networkCheckingManager;
        private readonly List<IRefreshable> refreshables = new List<IRefreshable>();

        public Refreshables(INetworkCheckingManager networkCheckingManager = null)
        {
            // A null argument falls back to the instance registered in the IoC container.
            this.networkCheckingManager = networkCheckingManager ?? Caliburn.Micro.IoC.Get<INetworkCheckingManager>();
        }

        public void Register(IRefreshable obj)
        {
            refreshables.Add(obj);
        }

        public async Task Run()
        {
            // Count is re-read on each pass because failing items are removed during the loop.
            for (var i = 0; i < refreshables.Count; i++)
            {
                try
                {
                    var itemSource = refreshables[i];
                    await itemSource.RefreshAsync();
                }
                catch (ObjectDisposedException ex)
                {
                    log.Info(ex, $"Refreshable disposed, disabling {refreshables[i]}");
                    refreshables.RemoveAt(i);
                    // Stepping back keeps the item that slid into slot i from being skipped.
                    i--;
                }
                catch (Exception ex)
                {
                    if (IsTransient(ex))
                    {
                        log.Debug(ex, "Items: {0} throw exception, but it can be still refreshed", refreshables[i]);
                        // Skipping the removal keeps the item registered for the next Run.
                        continue;
                    }

                    log.Error(ex, $"Refresh error, disabling {refreshables[i]}");

                    // we disable this refreshable object if refreshing ends with exception
                    refreshables.RemoveAt(i);
                    i--;
                }
            }
        }

        private bool IsTransient(Exception ex)
        {
            // An HTTP failure while the network is reported as connected is treated as a real
            // error and disables the item.
            return ex switch
            {
                // timeout exception is often temporary or user related
                TimeoutException _ => true,
                HttpRequestException _ => !networkCheckingManager.CurrentStatus.IsNetworkConnected,
                _ => false
            };
        }

        public int ItemsCount => refreshables.Count;
    }
}
