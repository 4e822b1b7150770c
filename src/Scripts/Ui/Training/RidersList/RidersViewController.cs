/*
 * Empty controller added by RidersViewBase, which reads its SelectedSportProfile.
 */
using Sydenor.UI.Common;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewController : BaseViewController
    {
    }
}
