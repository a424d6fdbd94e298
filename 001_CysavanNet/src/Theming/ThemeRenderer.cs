using System.Drawing;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Theming
{
    /// <summary>
    /// The renderers of a <see cref="Theme"/>.
    /// </summary>
    public class ThemeRenderer
    {
        private readonly GridThemeRenderer gridRenderer;

        /// <summary>
        /// Creates a renderer whose grid parts are drawn by <paramref name="gridRenderer"/>.
        /// </summary>
        public ThemeRenderer(GridThemeRenderer gridRenderer)
        {
            this.gridRenderer = gridRenderer;
        }

        /// <summary>
        /// Gets the renderer of the grid.
        /// </summary>
        public GridThemeRenderer GridRenderer
        {
            get { return this.gridRenderer; }
        }

        /// <summary>
        /// Draws the themed parts of a grid with the colours of a <see cref="Grid.ThemeAppearance"/>.
        /// </summary>
        public class GridThemeRenderer
        {
            private readonly Grid.ThemeAppearance themeAppearance;

            /// <summary>
            /// Creates a grid renderer with the given colours.
            /// </summary>
            public GridThemeRenderer(Grid.ThemeAppearance appearance)
            {
                this.themeAppearance = appearance;
            }

            /// <summary>
            /// Gets the theme's colours of the grid.
            /// </summary>
            public Grid.ThemeAppearance Appearance
            {
                get { return this.themeAppearance; }
            }

            /// <summary>
            /// Draws a column caption background: <paramref name="appearance"/> when normal, the
            /// theme's hover or pressed appearance when the mouse is over or presses the caption.
            /// </summary>
            public virtual void DrawBackground(Grid grid, Appearance appearance, ElementState state, Rectangle visibleBounds, Rectangle virtualBounds, Graphics graphics)
            {
                switch (state)
                {
                    case ElementState.Hovered:
                        appearance = this.themeAppearance.ColumnHover;
                        state = ElementState.Normal;
                        break;
                    case ElementState.Pressed:
                        appearance = this.themeAppearance.ColumnPressed;
                        state = ElementState.Normal;
                        break;
                }
                grid.Render.DrawCaption(appearance, state, virtualBounds, BorderSide.All, graphics);
            }
        }
    }
}
