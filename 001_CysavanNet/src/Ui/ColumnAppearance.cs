using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Appearance of a column (Column.Appearance): its caption and its cells. Values left unset
    /// come from the header, the grid's theme or <see cref="Preferences"/>.
    /// </summary>
    public sealed class ColumnAppearance
    {
        private readonly Column owner;
        private readonly ProxyAppearance captionColor;
        private readonly ProxyTextSettings captionTextSettings;
        private readonly ProxyImageSettings captionImageSettings;
        private readonly ProxyTextSettings cellTextSettings;
        private readonly ProxyImageSettings cellImageSettings;
        private ContentAlignment captionTextAlignment = ContentAlignment.MiddleCenter;
        private ContentAlignment? cellTextAlignment;
        private Font captionFont;
        private Font cellFont;

        /// <summary>
        /// Creates the appearance of <paramref name="owner"/>.
        /// </summary>
        public ColumnAppearance(Column owner)
        {
            this.owner = owner;
            this.captionColor = new ProxyAppearance(Preferences.Grid.ColumnPanelAppearance, OnChanged);
            this.captionTextSettings = new ProxyTextSettings(new TextSettings(), OnChanged);
            this.captionImageSettings = new ProxyImageSettings(new ImageSettings { Alignment = ContentAlignment.MiddleLeft }, OnChanged);
            this.cellTextSettings = new ProxyTextSettings(new TextSettings(), OnChanged);
            this.cellImageSettings = new ProxyImageSettings(new ImageSettings { Alignment = ContentAlignment.MiddleLeft }, OnChanged);
        }

        /// <summary>
        /// Gets or sets the colours of the caption. Until they are set, the caption takes the
        /// header's column panel colours (see <see cref="GetFinalCaptionAppearance"/>).
        /// </summary>
        public Appearance CaptionColor
        {
            get { return this.captionColor; }
            set { this.captionColor.Update(value); }
        }

        /// <summary>
        /// Gets or sets the caption font; unset, the header's column caption font.
        /// </summary>
        public Font CaptionFont
        {
            get
            {
                Header header = this.owner.Header;
                return this.captionFont ?? (header != null ? header.Appearance.ColumnCaptionFont : Preferences.Grid.ColumnCaptionFont);
            }
            set { this.captionFont = value; OnChanged(); }
        }

        /// <summary>
        /// Gets the layout of the caption text.
        /// </summary>
        public TextSettings CaptionTextSettings
        {
            get { return this.captionTextSettings; }
        }

        /// <summary>
        /// Gets or sets the alignment of the caption text.
        /// </summary>
        public ContentAlignment CaptionTextAlignment
        {
            get { return this.captionTextAlignment; }
            set { this.captionTextAlignment = value; OnChanged(); }
        }

        /// <summary>
        /// Gets the layout of the caption image.
        /// </summary>
        public ImageSettings CaptionImageSettings
        {
            get { return this.captionImageSettings; }
        }

        /// <summary>
        /// Gets or sets the font of the cells; null takes the grid's font.
        /// </summary>
        public Font CellFont
        {
            get { return this.cellFont; }
            set { this.cellFont = value; OnChanged(); }
        }

        /// <summary>
        /// Gets the layout of the cell text.
        /// </summary>
        public TextSettings CellTextSettings
        {
            get { return this.cellTextSettings; }
        }

        /// <summary>
        /// Gets or sets the alignment of the cell text; null aligns by the field type.
        /// </summary>
        public ContentAlignment? CellTextAlignment
        {
            get { return this.cellTextAlignment; }
            set { this.cellTextAlignment = value; OnChanged(); }
        }

        /// <summary>
        /// Gets the layout of the cell images.
        /// </summary>
        public ImageSettings CellImageSettings
        {
            get { return this.cellImageSettings; }
        }

        /// <summary>
        /// Gets the colours the caption is painted with: the caption's own when set, else the
        /// theme's normal column colours when the grid has a theme and keeps its default column
        /// panel, else the header's column panel colours.
        /// </summary>
        public Appearance GetFinalCaptionAppearance()
        {
            if (this.captionColor.SetterCalled)
                return this.captionColor;
            Header header = this.owner.Header;
            Grid grid = header != null ? header.Grid : null;
            if (grid != null && grid.Theme != null && !grid.Appearance.ShouldSerializeColumnPanel())
                return grid.Theme.Renderer.GridRenderer.Appearance.ColumnNormal;
            return header != null ? header.Appearance.ColumnPanel : this.captionColor;
        }

        private void OnChanged()
        {
            Header header = this.owner.Header;
            Grid grid = header != null ? header.Grid : null;
            if (grid != null)
            {
                grid.Invalidate(false);
                grid.impl.FireColumnAppearanceChanged(this.owner);
            }
        }
    }
}
