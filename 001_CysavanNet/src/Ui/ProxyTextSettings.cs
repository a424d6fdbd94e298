using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Text settings that show the values of a source until one of their setters is called; from
    /// then on they keep their own values. The source is never modified.
    /// </summary>
    public class ProxyTextSettings : TextSettings
    {
        /// <summary>
        /// Called after the values of the proxy have changed.
        /// </summary>
        public delegate void TextSettingsChangedHandler();

        private readonly TextSettings source;
        private readonly TextSettingsChangedHandler handler;
        private bool setterCalled;

        /// <summary>
        /// Creates a proxy of <paramref name="source"/>; <paramref name="handler"/> (may be null)
        /// is called after each change.
        /// </summary>
        public ProxyTextSettings(TextSettings source, TextSettingsChangedHandler handler)
            : base(source)
        {
            this.source = source;
            this.handler = handler;
            if (handler != null)
                Changed += OnValueChanged;
        }

        public override Padding Padding
        {
            get { return this.setterCalled ? base.Padding : this.source.Padding; }
            set { Detach(); base.Padding = value; }
        }

        public override bool RightToLeft
        {
            get { return this.setterCalled ? base.RightToLeft : this.source.RightToLeft; }
            set { Detach(); base.RightToLeft = value; }
        }

        public override StringTrimming Trimming
        {
            get { return this.setterCalled ? base.Trimming : this.source.Trimming; }
            set { Detach(); base.Trimming = value; }
        }

        public override bool VerticalOrientation
        {
            get { return this.setterCalled ? base.VerticalOrientation : this.source.VerticalOrientation; }
            set { Detach(); base.VerticalOrientation = value; }
        }

        public override bool Wrapping
        {
            get { return this.setterCalled ? base.Wrapping : this.source.Wrapping; }
            set { Detach(); base.Wrapping = value; }
        }

        private void Detach()
        {
            if (!this.setterCalled)
            {
                Assign(this.source);
                this.setterCalled = true;
            }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            this.handler();
        }
    }
}
