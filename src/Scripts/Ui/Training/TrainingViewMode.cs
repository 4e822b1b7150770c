/*
 * The training view, with None as value 0 and the default, followed by Map and Video.
 */
namespace Sydenor.UI.Training
{
    public enum TrainingViewMode
    {
        None,
        Map,
        Video
    }
}
