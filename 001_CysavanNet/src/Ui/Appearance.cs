using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Colours of a grid element: fore colour, back colour and an optional background gradient.
    /// Two appearances are equal when their values are equal.
    /// </summary>
    public class Appearance
    {
        private Color foreColor = Color.Black;
        private Color backColor = Color.White;
        private bool gradientEnabled;
        private Color gradientEndBackColor = Color.White;
        private GradientDirection gradientDirection = GradientDirection.Horizontal;

        /// <summary>
        /// Raised after a value of this appearance has changed.
        /// </summary>
        internal event EventHandler Changed;

        /// <summary>
        /// Creates an appearance with black text on a white background and no gradient.
        /// </summary>
        public Appearance()
        {
        }

        /// <summary>
        /// Creates a copy of <paramref name="appearance"/>.
        /// </summary>
        public Appearance(Appearance appearance)
        {
            Assign(appearance);
        }

        /// <summary>
        /// Creates an appearance with the given values.
        /// </summary>
        public Appearance(Color foreColor, Color backColor, bool gradientEnabled, Color gradientEndBackColor, GradientDirection gradientDirection)
        {
            this.foreColor = foreColor;
            this.backColor = backColor;
            this.gradientEnabled = gradientEnabled;
            this.gradientEndBackColor = gradientEndBackColor;
            this.gradientDirection = gradientDirection;
        }

        /// <summary>
        /// Gets or sets the text colour.
        /// </summary>
        public virtual Color ForeColor
        {
            get { return this.foreColor; }
            set
            {
                if (this.foreColor != value)
                {
                    this.foreColor = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the background colour (the start colour of the gradient).
        /// </summary>
        public virtual Color BackColor
        {
            get { return this.backColor; }
            set
            {
                if (this.backColor != value)
                {
                    this.backColor = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the background is a gradient from BackColor to GradientEndBackColor.
        /// </summary>
        public virtual bool GradientEnabled
        {
            get { return this.gradientEnabled; }
            set
            {
                if (this.gradientEnabled != value)
                {
                    this.gradientEnabled = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the end colour of the background gradient.
        /// </summary>
        public virtual Color GradientEndBackColor
        {
            get { return this.gradientEndBackColor; }
            set
            {
                if (this.gradientEndBackColor != value)
                {
                    this.gradientEndBackColor = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the direction of the background gradient.
        /// </summary>
        public virtual GradientDirection GradientDirection
        {
            get { return this.gradientDirection; }
            set
            {
                if (this.gradientDirection != value)
                {
                    this.gradientDirection = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Copies the values of <paramref name="appearance"/> without raising <see cref="Changed"/>.
        /// </summary>
        internal void Assign(Appearance appearance)
        {
            this.foreColor = appearance.ForeColor;
            this.backColor = appearance.BackColor;
            this.gradientEnabled = appearance.GradientEnabled;
            this.gradientEndBackColor = appearance.GradientEndBackColor;
            this.gradientDirection = appearance.GradientDirection;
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
            Appearance other = obj as Appearance;
            return other != null &&
                   other.ForeColor.ToArgb() == ForeColor.ToArgb() &&
                   other.BackColor.ToArgb() == BackColor.ToArgb() &&
                   other.GradientEnabled == GradientEnabled &&
                   other.GradientEndBackColor.ToArgb() == GradientEndBackColor.ToArgb() &&
                   other.GradientDirection == GradientDirection;
        }

        public override int GetHashCode()
        {
            int result = ForeColor.ToArgb();
            result = (result * 397) ^ BackColor.ToArgb();
            result = (result * 397) ^ GradientEnabled.GetHashCode();
            result = (result * 397) ^ GradientEndBackColor.ToArgb();
            result = (result * 397) ^ (int)GradientDirection;
            return result;
        }
    }
}
