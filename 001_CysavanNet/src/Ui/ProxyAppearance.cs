using System;
using System.Drawing;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// An appearance that shows the values of a source appearance until one of its setters is
    /// called; from then on it keeps its own values. The source is never modified, so paint
    /// handlers may change a proxy freely.
    /// </summary>
    public class ProxyAppearance : Appearance
    {
        /// <summary>
        /// Called after the values of a proxy have changed.
        /// </summary>
        public delegate void AppearanceCallback();

        private readonly Appearance source;
        private readonly Func<Appearance> sourceProvider;
        private readonly AppearanceCallback callback;
        private bool setterCalled;

        /// <summary>
        /// Creates a proxy of <paramref name="source"/>; <paramref name="callback"/> (may be null)
        /// is called after each change.
        /// </summary>
        public ProxyAppearance(Appearance source, AppearanceCallback callback)
            : base(source)
        {
            this.source = source;
            this.callback = callback;
            if (callback != null)
                Changed += OnValueChanged;
        }

        /// <summary>
        /// Creates a proxy whose source is looked up on each read, so that it follows a source
        /// that is replaced (the grid's appearance of a header that is not yet in a grid).
        /// </summary>
        internal ProxyAppearance(Func<Appearance> sourceProvider, AppearanceCallback callback)
            : this(sourceProvider(), callback)
        {
            this.sourceProvider = sourceProvider;
        }

        /// <summary>
        /// Gets whether a value was set on this proxy, so that it no longer follows its source.
        /// </summary>
        public bool SetterCalled
        {
            get { return this.setterCalled; }
        }

        private Appearance Source
        {
            get { return this.sourceProvider != null ? this.sourceProvider() : this.source; }
        }

        public override Color ForeColor
        {
            get { return this.setterCalled ? base.ForeColor : Source.ForeColor; }
            set { Detach(); base.ForeColor = value; }
        }

        public override Color BackColor
        {
            get { return this.setterCalled ? base.BackColor : Source.BackColor; }
            set { Detach(); base.BackColor = value; }
        }

        public override bool GradientEnabled
        {
            get { return this.setterCalled ? base.GradientEnabled : Source.GradientEnabled; }
            set { Detach(); base.GradientEnabled = value; }
        }

        public override Color GradientEndBackColor
        {
            get { return this.setterCalled ? base.GradientEndBackColor : Source.GradientEndBackColor; }
            set { Detach(); base.GradientEndBackColor = value; }
        }

        public override GradientDirection GradientDirection
        {
            get { return this.setterCalled ? base.GradientDirection : Source.GradientDirection; }
            set { Detach(); base.GradientDirection = value; }
        }

        /// <summary>
        /// Takes the values of <paramref name="appearance"/>; null makes the proxy follow its
        /// source again. The callback is called.
        /// </summary>
        public void Update(Appearance appearance)
        {
            if (appearance == null)
            {
                this.setterCalled = false;
                Assign(Source);
            }
            else
            {
                Assign(appearance);
                this.setterCalled = true;
            }
            OnChanged();
        }

        /// <summary>
        /// Takes the current values of the source; the callback is called when that changes what
        /// the proxy shows.
        /// </summary>
        public void Update()
        {
            Appearance before = new Appearance(this);
            Assign(Source);
            if (!Equals(before))
                OnChanged();
        }

        private void Detach()
        {
            if (!this.setterCalled)
            {
                Assign(Source);
                this.setterCalled = true;
            }
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            this.callback();
        }
    }
}
