using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Appearance of a header (Header.Appearance): its column panel, group panel and rows. The
    /// appearances follow the grid's (Grid.Appearance, the theme, <see cref="Preferences"/>) until
    /// a value is set on them.
    /// </summary>
    public sealed class HeaderAppearance
    {
        private readonly Header owner;
        private readonly ProxyAppearance columnPanel;
        private readonly ProxyAppearance evenRows;
        private readonly ProxyAppearance oddRows;
        private Font columnCaptionFont;
        private Font groupPanelFont;
        private ContentAlignment? groupPanelTextAlignment;

        /// <summary>
        /// Creates the appearance of <paramref name="owner"/>.
        /// </summary>
        public HeaderAppearance(Header owner)
        {
            this.owner = owner;
            this.columnPanel = new ProxyAppearance(
                delegate { Grid grid = owner.Grid; return grid != null ? grid.Appearance.ColumnPanel : Preferences.Grid.ColumnPanelAppearance; },
                OnChanged);
            this.evenRows = new ProxyAppearance(
                delegate { Grid grid = owner.Grid; return grid != null ? grid.impl.GetFinalEvenAppearance() : Preferences.Grid.EvenRowsAppearance; },
                OnChanged);
            this.oddRows = new ProxyAppearance(
                delegate { Grid grid = owner.Grid; return grid != null ? grid.impl.GetFinalOddAppearance() : Preferences.Grid.OddRowsAppearance; },
                OnChanged);
        }

        /// <summary>
        /// Gets or sets the appearance of the column panel; null follows the grid's again.
        /// </summary>
        public Appearance ColumnPanel
        {
            get { return this.columnPanel; }
            set { this.columnPanel.Update(value); }
        }

        /// <summary>
        /// Gets or sets the appearance of the even rows of this header; null follows the grid's again.
        /// </summary>
        public Appearance EvenRows
        {
            get { return this.evenRows; }
            set { this.evenRows.Update(value); }
        }

        /// <summary>
        /// Gets or sets the appearance of the odd rows of this header; null follows the grid's again.
        /// </summary>
        public Appearance OddRows
        {
            get { return this.oddRows; }
            set { this.oddRows.Update(value); }
        }

        /// <summary>
        /// Gets or sets the font of the column captions.
        /// </summary>
        public Font ColumnCaptionFont
        {
            get { return this.columnCaptionFont ?? Preferences.Grid.ColumnCaptionFont; }
            set { this.columnCaptionFont = value; OnChanged(); }
        }

        /// <summary>
        /// Gets or sets the font of the group panel.
        /// </summary>
        public Font GroupPanelFont
        {
            get { return this.groupPanelFont ?? Preferences.Grid.GroupPanelFont; }
            set { this.groupPanelFont = value; OnChanged(); }
        }

        /// <summary>
        /// Gets or sets the alignment of the group panel text.
        /// </summary>
        public ContentAlignment GroupPanelTextAlignment
        {
            get { return this.groupPanelTextAlignment ?? Preferences.Grid.GroupPanelTextAlignment; }
            set { this.groupPanelTextAlignment = value; OnChanged(); }
        }

        /// <summary>
        /// Gets whether the column panel appearance was set on this header.
        /// </summary>
        internal bool ColumnPanelSet
        {
            get { return this.columnPanel.SetterCalled; }
        }

        /// <summary>
        /// Gets whether the even rows appearance was set on this header.
        /// </summary>
        internal bool EvenRowsSet
        {
            get { return this.evenRows.SetterCalled; }
        }

        /// <summary>
        /// Gets whether the odd rows appearance was set on this header.
        /// </summary>
        internal bool OddRowsSet
        {
            get { return this.oddRows.SetterCalled; }
        }

        private void OnChanged()
        {
            Grid grid = this.owner.Grid;
            if (grid != null)
                grid.impl.FireAppearanceHeaderChanged();
        }
    }
}
