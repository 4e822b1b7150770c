namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// Model view of a runner.
    /// </summary>
    public abstract class RunnerModelView : BaseModelView
    {
    }
}
