/*
 * Turns a BLE UUID into a log string. It is prefixed with the constant's name when it matches a
 * public static Guid field of BleApi.Services or BleApi.Characteristics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Sydenor.Backend.Device.Ble.Extension
{
    public static class BleGuidExtension
    {
        private static Dictionary<Guid, string> names;

        /// <summary>
        /// Name of a known service or characteristic (see <see cref="BleApi"/>) with its UUID.
        /// </summary>
        public static string ToLogString(this Guid id)
        {
            // The name table is filled on first use. Services are added first and existing keys
            // are skipped, so a UUID found in both keeps its service name.
            if (names == null)
            {
                names = new Dictionary<Guid, string>();
                AddNames(typeof(BleApi.Services));
                AddNames(typeof(BleApi.Characteristics));
            }

            return names.TryGetValue(id, out var name) ? $"{name}({id.OsxString()})" : id.OsxString();
        }

        private static void AddNames(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(Guid)))
            {
                var id = (Guid)field.GetValue(null);
                if (!names.ContainsKey(id))
                {
                    names[id] = field.Name;
                }
            }
        }
    }
}
