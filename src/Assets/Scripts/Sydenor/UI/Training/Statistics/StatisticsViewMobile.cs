/*
 * Supplies the statistics view with two columns, and cells of 200×128 when large or 160×102
 * otherwise.
 */
using UnityEngine;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewMobile : StatisticsViewBase
    {
        protected override int ColumnCount => 2;

        protected override Vector2 GetCellSize(bool largeCells)
        {
            return largeCells ? new Vector2(200, 128) : new Vector2(160, 102);
        }
    }
}
