/*
 * Subclasses TrainersListViewDataSource without adding or overriding any member.
 */
namespace Sydenor.UI.Device.ClassicTrainers
{
    public class BrandsListViewDataSource : TrainersListViewDataSource
    {
    }
}
