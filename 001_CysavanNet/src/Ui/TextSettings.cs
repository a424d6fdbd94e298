using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Layout of a text: padding, direction, trimming and wrapping. Two settings are equal when
    /// their values are equal.
    /// </summary>
    public class TextSettings
    {
        private Padding padding = new Padding(2, 0, 2, 0);
        private bool rightToLeft;
        private StringTrimming trimming = StringTrimming.EllipsisCharacter;
        private bool verticalOrientation;
        private bool wrapping;

        /// <summary>
        /// Raised after a value of these settings has changed.
        /// </summary>
        internal event EventHandler Changed;

        /// <summary>
        /// Creates settings for a single left-to-right line trimmed with an ellipsis.
        /// </summary>
        public TextSettings()
        {
        }

        /// <summary>
        /// Creates a copy of <paramref name="settings"/>.
        /// </summary>
        public TextSettings(TextSettings settings)
        {
            Assign(settings);
        }

        /// <summary>
        /// Gets or sets the space around the text.
        /// </summary>
        public virtual Padding Padding
        {
            get { return this.padding; }
            set { if (this.padding != value) { this.padding = value; OnChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether the text runs from right to left.
        /// </summary>
        public virtual bool RightToLeft
        {
            get { return this.rightToLeft; }
            set { if (this.rightToLeft != value) { this.rightToLeft = value; OnChanged(); } }
        }

        /// <summary>
        /// Gets or sets how a text that does not fit is trimmed.
        /// </summary>
        public virtual StringTrimming Trimming
        {
            get { return this.trimming; }
            set { if (this.trimming != value) { this.trimming = value; OnChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether the text is written vertically.
        /// </summary>
        public virtual bool VerticalOrientation
        {
            get { return this.verticalOrientation; }
            set { if (this.verticalOrientation != value) { this.verticalOrientation = value; OnChanged(); } }
        }

        /// <summary>
        /// Gets or sets whether the text wraps onto several lines.
        /// </summary>
        public virtual bool Wrapping
        {
            get { return this.wrapping; }
            set { if (this.wrapping != value) { this.wrapping = value; OnChanged(); } }
        }

        /// <summary>
        /// Creates a string format for these settings with the given alignment.
        /// </summary>
        internal StringFormat CreateFormat(ContentAlignment alignment)
        {
            StringFormat format = new StringFormat();
            format.Alignment = PaintHelper.ContentToStringAlignment(alignment);
            format.LineAlignment = PaintHelper.ContentToStringLineAlignment(alignment);
            format.FormatFlags =
                  (RightToLeft ? StringFormatFlags.DirectionRightToLeft : 0)
                | (VerticalOrientation ? StringFormatFlags.DirectionVertical : 0)
                | (Wrapping ? 0 : StringFormatFlags.NoWrap);
            format.Trimming = Trimming;
            return format;
        }

        /// <summary>
        /// Copies the values of <paramref name="settings"/> without raising <see cref="Changed"/>.
        /// </summary>
        internal void Assign(TextSettings settings)
        {
            this.padding = settings.Padding;
            this.rightToLeft = settings.RightToLeft;
            this.trimming = settings.Trimming;
            this.verticalOrientation = settings.VerticalOrientation;
            this.wrapping = settings.Wrapping;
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
            TextSettings other = obj as TextSettings;
            return other != null &&
                   other.Padding == Padding &&
                   other.RightToLeft == RightToLeft &&
                   other.Trimming == Trimming &&
                   other.VerticalOrientation == VerticalOrientation &&
                   other.Wrapping == Wrapping;
        }

        public override int GetHashCode()
        {
            int result = Padding.GetHashCode();
            result = (result * 397) ^ RightToLeft.GetHashCode();
            result = (result * 397) ^ (int)Trimming;
            result = (result * 397) ^ VerticalOrientation.GetHashCode();
            result = (result * 397) ^ Wrapping.GetHashCode();
            return result;
        }
    }
}
