using System;
using System.Drawing;
using Cysavan.Net.Ui;
using Microsoft.Win32;

namespace Cysavan.Net.Theming
{
    /// <summary>
    /// A look for the grid (see Grid.Theme): where the grid's own appearance is left at its
    /// default, the theme's renderer and colours are used.
    /// </summary>
    public class Theme
    {
        private readonly ThemeRenderer renderer;

        /// <summary>
        /// Raised when the colours of <see cref="DefaultTheme"/> change with the system colours.
        /// </summary>
        public static event EventHandler DefaultThemeChanged;

        /// <summary>
        /// Creates a theme that draws with <paramref name="renderer"/>.
        /// </summary>
        public Theme(ThemeRenderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>
        /// Gets the renderer of the theme.
        /// </summary>
        public virtual ThemeRenderer Renderer
        {
            get { return this.renderer; }
        }

        /// <summary>
        /// The theme made of the current system colours. It follows changes of the system
        /// colours and raises <see cref="Theme.DefaultThemeChanged"/> when they change.
        /// </summary>
        public sealed class DefaultTheme : Theme
        {
            private static ThemeRenderer current;

            static DefaultTheme()
            {
                SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
            }

            /// <summary>
            /// Creates the default theme.
            /// </summary>
            public DefaultTheme()
                : base(null)
            {
            }

            /// <summary>
            /// Gets the renderer built from the current system colours.
            /// </summary>
            public override ThemeRenderer Renderer
            {
                get { return current ?? (current = CreateRenderer()); }
            }

            private static ThemeRenderer CreateRenderer()
            {
                Color text = SystemColors.ControlText;
                Appearance columnNormal = new Appearance(text, SystemColors.ControlLightLight, true, SystemColors.Control, GradientDirection.Vertical);
                Appearance columnHover = new Appearance(text, SystemColors.ControlLightLight, true,
                    PaintHelper.AlphaBlend(SystemColors.Control, Color.FromArgb(60, SystemColors.HotTrack)), GradientDirection.Vertical);
                Appearance columnPressed = new Appearance(text, SystemColors.Control, true, SystemColors.ControlDark, GradientDirection.Vertical);
                Appearance groupPanel = new Appearance(SystemColors.GrayText, SystemColors.Control, true, SystemColors.ControlLight, GradientDirection.Vertical);
                Appearance rowSelector = new Appearance(text, SystemColors.ControlLightLight, true, SystemColors.Control, GradientDirection.Horizontal);
                Appearance evenRow = new Appearance(SystemColors.WindowText, SystemColors.Window, false, SystemColors.Window, GradientDirection.Vertical);
                Color odd = PaintHelper.AlphaBlend(SystemColors.Window, Color.FromArgb(40, SystemColors.Control));
                Appearance oddRow = new Appearance(SystemColors.WindowText, odd, false, odd, GradientDirection.Vertical);
                return new ThemeRenderer(new ThemeRenderer.GridThemeRenderer(new Grid.ThemeAppearance(
                    columnNormal, columnHover, columnPressed, groupPanel, rowSelector, evenRow, oddRow,
                    Color.FromArgb(80, SystemColors.Highlight), Color.FromArgb(40, SystemColors.Highlight), SystemColors.Window)));
            }

            private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
            {
                if (e.Category == UserPreferenceCategory.Color || e.Category == UserPreferenceCategory.VisualStyle)
                {
                    current = null;
                    EventHandler handler = DefaultThemeChanged;
                    if (handler != null)
                        handler(null, EventArgs.Empty);
                }
            }
        }
    }
}
