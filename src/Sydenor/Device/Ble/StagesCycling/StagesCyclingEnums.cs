/*
 * A single operation code, 3, named for getting or setting weight, plus the two directions: 0 to
 * get and 1 to set.
 */
namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public enum OperationCode
    {
        GetSetWeight = 3
    }

    public enum OperationType
    {
        GetWeight = 0,
        SetWeight = 1
    }
}
