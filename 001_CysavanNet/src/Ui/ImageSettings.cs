using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Layout of an image: alignment, padding and stretching. Two settings are equal when their
    /// values are equal.
    /// </summary>
    public class ImageSettings
    {
        private ContentAlignment alignment = ContentAlignment.MiddleCenter;
        private Padding padding = Padding.Empty;
        private ImageStretch stretch = ImageStretch.NotSet;

        /// <summary>
        /// Raised after a value of these settings has changed.
        /// </summary>
        internal event EventHandler Changed;

        /// <summary>
        /// Creates settings for a centred image of natural size.
        /// </summary>
        public ImageSettings()
        {
        }

        /// <summary>
        /// Creates a copy of <paramref name="settings"/>.
        /// </summary>
        public ImageSettings(ImageSettings settings)
        {
            Assign(settings);
        }

        /// <summary>
        /// Gets or sets the alignment of the image within its bounds.
        /// </summary>
        public virtual ContentAlignment Alignment
        {
            get { return this.alignment; }
            set { if (this.alignment != value) { this.alignment = value; OnChanged(); } }
        }

        /// <summary>
        /// Gets or sets the space around the image.
        /// </summary>
        public virtual Padding Padding
        {
            get { return this.padding; }
            set { if (this.padding != value) { this.padding = value; OnChanged(); } }
        }

        /// <summary>
        /// Gets or sets how the image is sized within its bounds.
        /// </summary>
        public virtual ImageStretch Stretch
        {
            get { return this.stretch; }
            set { if (this.stretch != value) { this.stretch = value; OnChanged(); } }
        }

        /// <summary>
        /// Copies the values of <paramref name="settings"/> without raising <see cref="Changed"/>.
        /// </summary>
        internal void Assign(ImageSettings settings)
        {
            this.alignment = settings.Alignment;
            this.padding = settings.Padding;
            this.stretch = settings.Stretch;
        }

        /// <summary>
        /// Raises <see cref="Changed"/>.
        /// </summary>
        protected void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public override bool Equals(object obj)
        {
            ImageSettings other = obj as ImageSettings;
            return other != null &&
                   other.Alignment == Alignment &&
                   other.Padding == Padding &&
                   other.Stretch == Stretch;
        }

        public override int GetHashCode()
        {
            return ((int)Alignment * 397 ^ Padding.GetHashCode()) * 397 ^ (int)Stretch;
        }
    }
}
