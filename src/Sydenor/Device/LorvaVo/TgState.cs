/*
 * On is 0, so a default TgState value reads as On, not Off.
 */
namespace Sydenor.Backend.Device.LorvaVo
{
    public enum TgState
    {
        On = 0,
        Off = 1
    }
}
