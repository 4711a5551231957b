/*
 * Sizes the cells of the sibling GridLayoutGroup so that a fixed number of columns fills the
 * rect's width, or a fixed number of rows fills its height. The other cell dimension comes from
 * cellAspectRatio or from the shape of aspectRatioFromTransform. Start always computes the layout
 * once. Update recomputes only when scaleOnlyOnStartup is false, the constraint count is non-zero
 * and the rect size differs from the size stored at the last recalculation. When
 * keepDefaultSpacing is false, cells are truncated to whole units and the leftover space is spread
 * into the spacing instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Framework.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform), typeof(GridLayoutGroup))]
    public class UIFlexibleGridController : MonoBehaviour
    {
        private RectTransform _rt;
        private GridLayoutGroup _glg;
        /// <summary>
        /// Rect size at the last recalculation; HasSizeChanged compares it with exact float
        /// equality, so any change in size triggers a rebuild.
        /// </summary>
        private float _lastWidth;
        private float _lastHeight;

        /// <summary>
        /// Ratio of cell height to cell width: the column case multiplies cell width by it and the
        /// row case divides cell height by it. It is ignored whenever aspectRatioFromTransform is
        /// set.
        /// </summary>
        [Space]
        public float cellAspectRatio;
        public RectTransform aspectRatioFromTransform;

        public bool scaleOnlyOnStartup = true;
        public bool keepDefaultSpacing = true;

        /// <summary>
        /// Reused buffer for GetLocalCorners, so no array is allocated on each recalculation.
        /// </summary>
        private Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// Looked up once and cached; the lookup runs again if the cached reference compares as
        /// null.
        /// </summary>
        private RectTransform Rt
        {
            get
            {
                if (_rt == null)
                {
                    _rt = GetComponent<RectTransform>();
                }

                return _rt;
            }
        }

        private GridLayoutGroup Glg
        {
            get
            {
                if (_glg == null)
                {
                    _glg = GetComponent<GridLayoutGroup>();
                }

                return _glg;
            }
        }

        void Start()
        {
            _glg = GetComponent<GridLayoutGroup>();

            _lastWidth = Rt.rect.width;
            _lastHeight = Rt.rect.height;

            if (_glg.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                UpdateFixedColumnCount();
            }

            if (_glg.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                UpdateFixedRowCount();
            }
        }

        void Update()
        {
            // Both update methods divide by constraintCount, so a zero count skips all work.
            if (Glg.constraintCount == 0)
            {
                return;
            }

            if (scaleOnlyOnStartup)
            {
                return;
            }

            if (HasSizeChanged() == false)
            {
                return;
            }
            
            // The size is stored before recalculating, so later frames compare against it and do
            // no work until the rect changes again.
            _lastWidth = Rt.rect.width;
            _lastHeight = Rt.rect.height;

            if (Glg.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                UpdateFixedColumnCount();
                return;
            }

            if (Glg.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                UpdateFixedRowCount();
                return;
            }
        }

        private bool HasSizeChanged()
        {
            return _lastHeight != Rt.rect.height || _lastWidth != Rt.rect.width;
        }

        private void UpdateFixedColumnCount()
        {
            // Example: width 400, padding 10 and 10, 3 columns, spacing.x 10, keepDefaultSpacing
            // on: 380 - 30 = 350 available, cell width 116.67, and with cellAspectRatio 1.5 the
            // cell height is 175.
            var availableWidth = Rt.rect.width - Glg.padding.left - Glg.padding.right;

            if (keepDefaultSpacing)
            {
                availableWidth -= (Glg.constraintCount * Glg.spacing.x);
            }

            float cellWidth = (availableWidth / Glg.constraintCount);

            if (keepDefaultSpacing == false)
            {
                // Truncates to a whole unit. With the numbers above but keepDefaultSpacing off:
                // 380 / 3 = 126.67 becomes 126, and the spacing step below sets (380 - 378) / 2 =
                // 1.
                cellWidth = (int) cellWidth;
            }

            float cellHeight;
            if (aspectRatioFromTransform != null)
            {
                // GetLocalCorners fills bottom-left, top-left, top-right, bottom-right, so 3 minus
                // 0 gives the width along the bottom edge and 2 minus 3 gives the height along the
                // right edge.
                aspectRatioFromTransform.GetLocalCorners(_corners);

                var aspectWidth = (_corners[3].x - _corners[0].x);
                var aspectHeight = (_corners[2].y - _corners[3].y);

                cellHeight = (cellWidth * (aspectHeight / aspectWidth));
            }
            else
            {
                cellHeight = cellWidth * cellAspectRatio;
            }

            var cz = Glg.cellSize;
            cz.x = cellWidth;
            cz.y = cellHeight;
            Glg.cellSize = cz;

            if (!keepDefaultSpacing && Glg.constraintCount != 1)
            {
                // Spreads the width left over after the whole-unit cells across the gaps between
                // columns; a single column has no gaps, and the divisor would be zero.
                float newSpacingX = (availableWidth - (cellWidth * Glg.constraintCount)) / (Glg.constraintCount - 1);

                var sz = Glg.spacing;
                sz.x = newSpacingX;
                Glg.spacing = sz;
            }
        }

        private void UpdateFixedRowCount()
        {
            // Mirror of the column case, along the vertical axis.
            var availableHeight = Rt.rect.height - Glg.padding.top - Glg.padding.bottom;

            if (keepDefaultSpacing)
            {
                availableHeight -= (Glg.constraintCount * Glg.spacing.y);
            }

            float cellWidth;
            var cellHeight = (availableHeight / Glg.constraintCount);

            if (!keepDefaultSpacing)
            {
                cellHeight = (int) cellHeight;
            }

            if (aspectRatioFromTransform != null)
            {
                aspectRatioFromTransform.GetLocalCorners(_corners);

                var aspectWidth = _corners[3].x - _corners[0].x;
                var aspectHeight = _corners[2].y - _corners[3].y;

                // Keeps the reference rect's width-to-height shape, now starting from the height
                // that fills one row.
                cellWidth = (cellHeight * aspectWidth) / aspectHeight;
            }
            else
            {
                cellWidth = cellHeight / cellAspectRatio;
            }

            var cz = Glg.cellSize;
            cz.x = cellWidth;
            cz.y = cellHeight;
            Glg.cellSize = cz;
            
            if (keepDefaultSpacing == false && Glg.constraintCount != 1)
            {
                float newSpacingY = (availableHeight - (cellHeight * Glg.constraintCount)) / (Glg.constraintCount - 1);

                var sz = Glg.spacing;
                sz.y = newSpacingY;
                Glg.spacing = sz;
            }
        }
    }
}
