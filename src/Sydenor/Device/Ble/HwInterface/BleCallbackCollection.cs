/*
 * Keeps the callbacks of pending native BLE requests, grouped under a peripheral, service or
 * characteristic key. One key can hold callbacks of several delegate types, and each type is
 * looked up, invoked or removed on its own. Clear drops everything that belongs to a given
 * peripheral, whatever the key kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Callbacks of pending requests to the native BLE stack, kept per peripheral, service or characteristic.
    /// </summary>
    public class BleCallbackCollection
    {
        /// <summary>
        /// Delegates of different types can share one key's list in the order they were added.
        /// </summary>
        private readonly Dictionary<object, List<Delegate>> callbacks = new Dictionary<object, List<Delegate>>();

        public void Add(object key, Delegate callback)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // A null callback is ignored rather than rejected, while a null key throws.
            if (callback == null)
            {
                return;
            }

            if (!callbacks.TryGetValue(key, out var list))
            {
                list = new List<Delegate>();
                callbacks[key] = list;
            }

            list.Add(callback);
        }

        public bool CallbackExists<T>(object key) where T : Delegate
        {
            return callbacks.TryGetValue(key, out var list) && list.OfType<T>().Any();
        }

        public List<T> GetCallbacks<T>(object key) where T : Delegate
        {
            if (!callbacks.TryGetValue(key, out var list))
            {
                return null;
            }

            var result = list.OfType<T>().ToList();
            // Returns null rather than an empty list when none of that type is registered.
            return result.Count > 0 ? result : null;
        }

        /// <summary>
        /// Removes the callbacks of type <typeparamref name="T"/> registered for the key and invokes them.
        /// </summary>
        public void RemoveAndInvoke<T>(object key, Action<T> invoker) where T : Delegate
        {
            if (!callbacks.TryGetValue(key, out var list))
            {
                return;
            }

            // The matching callbacks are copied and removed before any is invoked, so a callback
            // that registers a new request for the same key keeps it.
            var toInvoke = list.OfType<T>().ToList();
            list.RemoveAll(c => c is T);
            // An empty list is dropped, so each remaining key has at least one callback.
            if (list.Count == 0)
            {
                callbacks.Remove(key);
            }

            foreach (var callback in toInvoke)
            {
                invoker(callback);
            }
        }

        /// <summary>
        /// Removes all callbacks of the peripheral, its services and their characteristics.
        /// </summary>
        public void Clear(BlePeripheralInfo peripheral)
        {
            // The keys are copied with ToList, because removing entries while enumerating the
            // dictionary's keys would throw.
            foreach (var key in callbacks.Keys.Where(k => Equals(PeripheralOf(k), peripheral)).ToList())
            {
                callbacks.Remove(key);
            }
        }

        public void ClearAll()
        {
            callbacks.Clear();
        }

        private static BlePeripheralInfo PeripheralOf(object key)
        {
            switch (key)
            {
                case BlePeripheralInfo peripheral:
                    return peripheral;
                case BleServiceInfo service:
                    return service.Peripheral;
                case BleCharacteristicInfo characteristic:
                    return characteristic.Peripheral;
                // Keys of other types map to null, so they are removed only when Clear is given
                // null.
                default:
                    return null;
            }
        }
    }
}
