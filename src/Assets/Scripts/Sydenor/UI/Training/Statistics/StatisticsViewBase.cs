using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    /// <summary>
    /// Grid of <see cref="StatisticView"/> tiles with the statistics of the ride so far.
    /// </summary>
    public abstract class StatisticsViewBase : UIView
    {
        private UIRect gridRect;
        private GridLayoutGroup grid;
        private readonly List<StatisticView> tiles = new List<StatisticView>();
        private bool large;

        public StatisticsController Controller { get; private set; }

        /// <summary>
        /// Number of tile columns of the grid.
        /// </summary>
        protected abstract int ColumnCount { get; }

        /// <summary>
        /// Size of a tile, normal or large.
        /// </summary>
        protected abstract Vector2 GetCellSize(bool largeCells);

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<StatisticsController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            gridRect = UIRect.Create<UIRect>(transform, "gridRect");
            grid = gridRect.AddComponent<GridLayoutGroup>();
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = ColumnCount;
            grid.cellSize = GetCellSize(false);
        }

        /// <summary>
        /// Gets the tile at an index, creating the missing ones.
        /// </summary>
        public StatisticView GetTile(int index)
        {
            while (tiles.Count <= index)
            {
                tiles.Add(UIRect.Create<StatisticView>(gridRect.transform, "statisticView"));
                NeedsLayoutChildren = true;
            }

            return tiles[index];
        }

        public void SetLarge(bool largeCells)
        {
            if (large == largeCells)
            {
                return;
            }

            large = largeCells;
            grid.cellSize = GetCellSize(large);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            int rows = (tiles.Count + ColumnCount - 1) / ColumnCount;
            Size = new Vector2(grid.cellSize.x * ColumnCount, grid.cellSize.y * rows);
            gridRect.Size = Size;
            gridRect.Layout(0, 0, 0, 0, 0, 0, 0, 0);
        }
    }
}
