/*
 * Gender of a rider, sent as one byte by RiderInfo.
 */
namespace MPCommon.Messages
{
    public enum RiderGender : byte
    {
        Male = 0,
        Female = 1,
    }
}
