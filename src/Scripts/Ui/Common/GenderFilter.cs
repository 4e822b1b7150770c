/*
 * Gender filter, with All as value 0 and the default, followed by Men and Women.
 */
namespace Sydenor.UI.Common
{
    public enum GenderFilter
    {
        All,
        Men,
        Women
    }
}
