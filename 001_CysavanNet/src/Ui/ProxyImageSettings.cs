using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Image settings that show the values of a source until one of their setters is called; from
    /// then on they keep their own values. The source is never modified.
    /// </summary>
    public class ProxyImageSettings : ImageSettings
    {
        /// <summary>
        /// Called after the values of the proxy have changed.
        /// </summary>
        public delegate void ImageSettingsChangedHandler();

        private readonly ImageSettings source;
        private readonly ImageSettingsChangedHandler handler;
        private bool setterCalled;

        /// <summary>
        /// Creates a proxy of <paramref name="source"/>; <paramref name="handler"/> (may be null)
        /// is called after each change.
        /// </summary>
        public ProxyImageSettings(ImageSettings source, ImageSettingsChangedHandler handler)
            : base(source)
        {
            this.source = source;
            this.handler = handler;
            if (handler != null)
                Changed += OnValueChanged;
        }

        public override ContentAlignment Alignment
        {
            get { return this.setterCalled ? base.Alignment : this.source.Alignment; }
            set { Detach(); base.Alignment = value; }
        }

        public override Padding Padding
        {
            get { return this.setterCalled ? base.Padding : this.source.Padding; }
            set { Detach(); base.Padding = value; }
        }

        public override ImageStretch Stretch
        {
            get { return this.setterCalled ? base.Stretch : this.source.Stretch; }
            set { Detach(); base.Stretch = value; }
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
