/*
 * Supplies the statistics view with three columns, and cells of 250×160 when large or 200×128
 * otherwise.
 */
using UnityEngine;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewDesktop : StatisticsViewBase
    {
        protected override int ColumnCount => 3;

        protected override Vector2 GetCellSize(bool largeCells)
        {
            return largeCells ? new Vector2(250, 160) : new Vector2(200, 128);
        }
    }
}
