/*
 * Persists device sets as one DeviceSetData value: Load reads it and Save writes it back.
 */
namespace Sydenor.Backend.DeviceSet
{
    public interface IDeviceSetsDao
    {
        DeviceSetData Load();

        void Save(DeviceSetData deviceSets);
    }
}
