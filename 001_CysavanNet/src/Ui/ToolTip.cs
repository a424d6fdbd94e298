using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// A tooltip component, drawn as a balloon when IsBalloon is set. Each control has its own settings
    /// (this[control]): while Enabled, with a Text or a CustomControl, the tooltip shows in a borderless,
    /// top-most window that does not take the focus, next to Location (the control's client coordinates) as
    /// Orientation says. With a Region it hides when the mouse leaves the region (and the tooltip, when
    /// KeepVisibleOverTooltip is set).
    /// </summary>
    [ToolboxItem(false)]
    public class ToolTip : Component
    {
        private readonly Dictionary<Control, TooltipSettings> settings = new Dictionary<Control, TooltipSettings>();
        private TooltipWindow window;
        private TooltipSettings current;
        private Timer regionTimer;
        private bool active = true;
        private bool isBalloon;
        private bool resizable;
        private bool keepVisibleOverTooltip;
        private bool autoSize = true;
        private bool closeButton;
        private bool moveVisibleTooltip;
        private ContentAlignment orientation = ContentAlignment.TopRight;
        private Size tooltipSize = new Size(200, 100);
        private Bitmap titleIcon;
        private Color backColor = SystemColors.Info;

        public ToolTip()
        {
        }

        public ToolTip(IContainer container)
            : this()
        {
            if (container != null)
                container.Add(this);
        }

        /// <summary>
        /// Gets the tooltip settings of a control.
        /// </summary>
        public TooltipSettings this[Control control]
        {
            get
            {
                TooltipSettings result;
                if (!this.settings.TryGetValue(control, out result))
                {
                    result = new TooltipSettings(this, control);
                    this.settings.Add(control, result);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets or sets whether the tooltip shows at all.
        /// </summary>
        public bool Active
        {
            get { return this.active; }
            set
            {
                this.active = value;
                if (!value)
                    HideTooltip();
            }
        }

        /// <summary>
        /// Gets or sets whether the tooltip is drawn as a rounded balloon with a stem pointing at its location.
        /// </summary>
        public bool IsBalloon
        {
            get { return this.isBalloon; }
            set { this.isBalloon = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets whether the user can resize the shown tooltip with its size grip.
        /// </summary>
        public bool Resizable
        {
            get { return this.resizable; }
            set { this.resizable = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets whether a tooltip with a region stays shown while the mouse is over it.
        /// </summary>
        public bool KeepVisibleOverTooltip
        {
            get { return this.keepVisibleOverTooltip; }
            set { this.keepVisibleOverTooltip = value; }
        }

        /// <summary>
        /// Gets or sets where the tooltip shows relative to its location: TopRight puts it above and to the right.
        /// </summary>
        public ContentAlignment Orientation
        {
            get { return this.orientation; }
            set { this.orientation = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets the size of the content when AutoSize is off.
        /// </summary>
        public Size TooltipSize
        {
            get { return this.tooltipSize; }
            set { this.tooltipSize = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets whether the content takes the size of its text or custom control.
        /// </summary>
        public bool AutoSize
        {
            get { return this.autoSize; }
            set { this.autoSize = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets whether the tooltip has a close button in its title.
        /// </summary>
        public bool CloseButton
        {
            get { return this.closeButton; }
            set { this.closeButton = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets the icon shown in the title.
        /// </summary>
        public Bitmap TitleIcon
        {
            get { return this.titleIcon; }
            set { this.titleIcon = value; Relayout(); }
        }

        /// <summary>
        /// Gets or sets whether the user can drag the shown tooltip to another place.
        /// </summary>
        public bool MoveVisibleTooltip
        {
            get { return this.moveVisibleTooltip; }
            set { this.moveVisibleTooltip = value; }
        }

        /// <summary>
        /// Gets or sets the background colour; SystemColors.Info by default.
        /// </summary>
        public Color BackColor
        {
            get { return this.backColor; }
            set
            {
                this.backColor = value;
                if (this.window != null)
                {
                    this.window.BackColor = value;
                    this.window.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets whether the tooltip is shown.
        /// </summary>
        public bool IsVisible
        {
            get { return this.window != null && this.window.Visible; }
        }

        /// <summary>
        /// Occurs before the tooltip shows; a handler may fill the custom control, set the title or cancel.
        /// </summary>
        public event EventHandler<TooltipPopupEventArgs> Popup;

        /// <summary>
        /// Occurs when the shown tooltip hides.
        /// </summary>
        public event EventHandler<TooltipHideEventArgs> Hide;

        /// <summary>
        /// Shows, moves or hides the tooltip after a control's settings changed.
        /// </summary>
        private void Update(TooltipSettings s, bool popup)
        {
            Control control = s.control;
            bool show = this.active && s.enabled && (!string.IsNullOrEmpty(s.text) || s.customControl != null) &&
                        !control.IsDisposed && control.IsHandleCreated && control.Visible;
            if (!show)
            {
                if (this.current == s)
                    HideTooltip();
                return;
            }
            string title = this.window != null ? this.window.Title : null;
            if (popup || this.current != s || !IsVisible)
            {
                HideTooltip();
                TooltipPopupEventArgs e = new TooltipPopupEventArgs(s.customControl);
                if (Popup != null)
                    Popup(this, e);
                if (e.Cancel)
                    return;
                title = e.TitleText;
                this.current = s;
            }
            if (this.window == null)
                this.window = new TooltipWindow(this);
            this.window.ShowFor(s, title);
            if (!s.region.IsEmpty)
            {
                if (this.regionTimer == null)
                {
                    this.regionTimer = new Timer();
                    this.regionTimer.Interval = 200;
                    this.regionTimer.Tick += OnRegionTimerTick;
                }
                this.regionTimer.Start();
            }
        }

        private void Relayout()
        {
            if (this.current != null && IsVisible)
                this.window.ShowFor(this.current, this.window.Title);
        }

        private void HideTooltip()
        {
            if (this.regionTimer != null)
                this.regionTimer.Stop();
            this.current = null;
            if (IsVisible)
            {
                this.window.Hide();
                if (Hide != null)
                    Hide(this, new TooltipHideEventArgs());
            }
        }

        private void OnRegionTimerTick(object sender, EventArgs e)
        {
            TooltipSettings s = this.current;
            if (s == null || s.control.IsDisposed || s.region.IsEmpty)
            {
                this.regionTimer.Stop();
                return;
            }
            Point mouse = Control.MousePosition;
            bool overTooltip = this.keepVisibleOverTooltip && IsVisible && this.window.Bounds.Contains(mouse);
            if (!overTooltip && !s.control.RectangleToScreen(s.region).Contains(mouse))
                HideTooltip();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HideTooltip();
                if (this.regionTimer != null)
                    this.regionTimer.Dispose();
                if (this.window != null)
                {
                    this.window.Controls.Clear();
                    this.window.Dispose();
                    this.window = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tooltip settings of one control.
        /// </summary>
        public sealed class TooltipSettings
        {
            private readonly ToolTip owner;
            internal readonly Control control;
            internal Point location;
            internal Rectangle region;
            internal bool enabled;
            internal string text;
            internal Control customControl;

            internal TooltipSettings(ToolTip owner, Control control)
            {
                this.owner = owner;
                this.control = control;
            }

            /// <summary>
            /// Gets or sets the point the tooltip shows at, in the control's client coordinates.
            /// </summary>
            public Point Location
            {
                get { return this.location; }
                set { this.location = value; this.owner.Update(this, false); }
            }

            /// <summary>
            /// Gets or sets the area of the control, in client coordinates, that keeps the tooltip shown; empty
            /// for none.
            /// </summary>
            public Rectangle Region
            {
                get { return this.region; }
                set { this.region = value; }
            }

            /// <summary>
            /// Gets or sets whether the tooltip shows for the control; setting it to true shows it again.
            /// </summary>
            public bool Enabled
            {
                get { return this.enabled; }
                set
                {
                    bool popup = value && !this.enabled;
                    this.enabled = value;
                    this.owner.Update(this, popup);
                }
            }

            /// <summary>
            /// Gets or sets the text shown when there is no custom control.
            /// </summary>
            public string Text
            {
                get { return this.text; }
                set { this.text = value; this.owner.Update(this, false); }
            }

            /// <summary>
            /// Gets or sets a control shown in the tooltip instead of the text.
            /// </summary>
            public Control CustomControl
            {
                get { return this.customControl; }
                set { this.customControl = value; this.owner.Update(this, false); }
            }
        }

        /// <summary>
        /// Provides data for the <see cref="ToolTip.Popup"/> event.
        /// </summary>
        public class TooltipPopupEventArgs : EventArgs
        {
            private readonly Control customControl;

            public TooltipPopupEventArgs(Control customControl)
            {
                this.customControl = customControl;
            }

            /// <summary>
            /// Gets the custom control the tooltip will show, or null.
            /// </summary>
            public Control CustomControl
            {
                get { return this.customControl; }
            }

            /// <summary>
            /// Gets or sets the title shown above the content.
            /// </summary>
            public string TitleText { get; set; }

            /// <summary>
            /// Gets or sets whether the tooltip stays hidden.
            /// </summary>
            public bool Cancel { get; set; }
        }

        /// <summary>
        /// The window of a shown tooltip.
        /// </summary>
        private sealed class TooltipWindow : TransparentImageHolder
        {
            private const int Pad = 6;
            private const int StemSize = 10;
            private const int TitleHeight = 20;
            private const int GripSize = 10;
            private const int MaxTextWidth = 300;
            private readonly ToolTip owner;
            private readonly Font titleFont;
            private string text;
            private Control custom;
            private bool stemAtBottom;
            private bool hasStem;
            private int tipX;
            private Point dragStart;
            private Rectangle dragBounds;
            private bool moving;
            private bool sizing;

            public TooltipWindow(ToolTip owner)
            {
                this.owner = owner;
                this.titleFont = new Font(Font, FontStyle.Bold);
                BackColor = owner.backColor;
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            }

            public string Title { get; private set; }

            private bool HasTitle
            {
                get { return !string.IsNullOrEmpty(Title) || this.owner.titleIcon != null || this.owner.closeButton; }
            }

            private Rectangle Body
            {
                get { return new Rectangle(0, this.hasStem && !this.stemAtBottom ? StemSize : 0, Width - 1, Height - (this.hasStem ? StemSize : 0) - 1); }
            }

            private Rectangle Inner
            {
                get
                {
                    Rectangle inner = Body;
                    inner.Inflate(-Pad, -Pad);
                    return inner;
                }
            }

            private Rectangle ContentBounds
            {
                get
                {
                    Rectangle inner = Inner;
                    int top = HasTitle ? TitleHeight : 0;
                    return new Rectangle(inner.X, inner.Y + top, inner.Width, inner.Height - top - (this.owner.resizable ? GripSize : 0));
                }
            }

            private Rectangle CloseBounds
            {
                get { return new Rectangle(Inner.Right - 14, Inner.Y + 1, 14, 14); }
            }

            private Rectangle GripBounds
            {
                get { return new Rectangle(Body.Right - GripSize, Body.Bottom - GripSize, GripSize, GripSize); }
            }

            /// <summary>
            /// Lays the tooltip out for the settings and shows it at their location.
            /// </summary>
            public void ShowFor(TooltipSettings s, string title)
            {
                Title = title;
                this.text = s.text;
                if (!ReferenceEquals(this.custom, s.customControl))
                {
                    if (this.custom != null)
                        Controls.Remove(this.custom);
                    this.custom = s.customControl;
                    if (this.custom != null)
                        Controls.Add(this.custom);
                }
                ContentAlignment o = this.owner.orientation;
                bool top = o == ContentAlignment.TopLeft || o == ContentAlignment.TopCenter || o == ContentAlignment.TopRight;
                bool bottom = o == ContentAlignment.BottomLeft || o == ContentAlignment.BottomCenter || o == ContentAlignment.BottomRight;
                bool left = o == ContentAlignment.TopLeft || o == ContentAlignment.MiddleLeft || o == ContentAlignment.BottomLeft;
                bool center = o == ContentAlignment.TopCenter || o == ContentAlignment.MiddleCenter || o == ContentAlignment.BottomCenter;
                this.hasStem = this.owner.isBalloon && (top || bottom);
                this.stemAtBottom = top;

                Size content = this.owner.autoSize
                                   ? (this.custom != null ? this.custom.Size : TextRenderer.MeasureText(this.text ?? string.Empty, Font, new Size(MaxTextWidth, 0), TextFormatFlags.WordBreak))
                                   : this.owner.tooltipSize;
                int width = content.Width + 2 * Pad + 1;
                int height = content.Height + 2 * Pad + 1 + (HasTitle ? TitleHeight : 0) + (this.owner.resizable ? GripSize : 0) + (this.hasStem ? StemSize : 0);
                Point p = s.control.PointToScreen(s.location);
                Rectangle area = Screen.GetWorkingArea(p);
                // With no room above the point the balloon opens below it, and the other way round.
                if (top && p.Y - height < area.Top || bottom && p.Y + height > area.Bottom)
                {
                    top = !top;
                    bottom = !bottom;
                    this.stemAtBottom = top;
                }
                int x = left ? p.X - width : center ? p.X - width / 2 : p.X;
                int y = top ? p.Y - height : bottom ? p.Y : p.Y - height / 2;
                x = Math.Max(area.Left, Math.Min(x, area.Right - width));
                y = Math.Max(area.Top, Math.Min(y, area.Bottom - height));
                this.tipX = Math.Max(0, Math.Min(width - 1, p.X - x));
                Bounds = new Rectangle(x, y, width, height);
                if (this.custom != null)
                {
                    this.custom.Bounds = ContentBounds;
                    this.custom.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                }
                UpdateShape();
                Invalidate();
                ShowNonActive();
            }

            private GraphicsPath Shape()
            {
                GraphicsPath path = new GraphicsPath();
                Rectangle body = Body;
                int r = this.owner.isBalloon ? 6 : 0;
                if (r > 0)
                {
                    path.AddArc(body.X, body.Y, 2 * r, 2 * r, 180, 90);
                    path.AddArc(body.Right - 2 * r, body.Y, 2 * r, 2 * r, 270, 90);
                    path.AddArc(body.Right - 2 * r, body.Bottom - 2 * r, 2 * r, 2 * r, 0, 90);
                    path.AddArc(body.X, body.Bottom - 2 * r, 2 * r, 2 * r, 90, 90);
                    path.CloseFigure();
                }
                else
                {
                    path.AddRectangle(body);
                }
                if (this.hasStem)
                {
                    int edge = this.stemAtBottom ? body.Bottom : body.Top;
                    int baseX = Math.Max(body.X + r, Math.Min(this.tipX - 6, body.Right - r - 12));
                    path.AddPolygon(new Point[]
                                        {
                                            new Point(baseX, edge), new Point(baseX + 12, edge),
                                            new Point(this.tipX, this.stemAtBottom ? Height - 1 : 0)
                                        });
                }
                return path;
            }

            private void UpdateShape()
            {
                System.Drawing.Region old = Region;
                if (this.owner.isBalloon)
                {
                    using (GraphicsPath path = Shape())
                    {
                        Region = new System.Drawing.Region(path);
                    }
                }
                else
                {
                    Region = null;
                }
                if (old != null)
                    old.Dispose();
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
                if (this.owner.isBalloon)
                    UpdateShape();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath path = Shape())
                using (Brush brush = new SolidBrush(this.owner.backColor))
                {
                    g.FillPath(brush, path);
                    g.DrawPath(SystemPens.ControlDarkDark, path);
                }
                g.SmoothingMode = SmoothingMode.Default;
                Rectangle inner = Inner;
                if (HasTitle)
                {
                    int textX = inner.X;
                    if (this.owner.titleIcon != null)
                    {
                        g.DrawImage(this.owner.titleIcon, new Rectangle(inner.X, inner.Y, 16, 16));
                        textX += 20;
                    }
                    Rectangle titleBounds = new Rectangle(textX, inner.Y, inner.Right - textX - (this.owner.closeButton ? 16 : 0), TitleHeight - 2);
                    TextRenderer.DrawText(g, Title, this.titleFont, titleBounds, SystemColors.InfoText, TextFormatFlags.EndEllipsis);
                    if (this.owner.closeButton)
                    {
                        Rectangle close = CloseBounds;
                        g.DrawLine(SystemPens.ControlDarkDark, close.Left + 3, close.Top + 3, close.Right - 4, close.Bottom - 4);
                        g.DrawLine(SystemPens.ControlDarkDark, close.Right - 4, close.Top + 3, close.Left + 3, close.Bottom - 4);
                    }
                }
                if (this.custom == null)
                    TextRenderer.DrawText(g, this.text, Font, ContentBounds, SystemColors.InfoText, TextFormatFlags.WordBreak);
                if (this.owner.resizable)
                {
                    Rectangle grip = GripBounds;
                    ControlPaint.DrawSizeGrip(g, this.owner.backColor, grip.X, grip.Y, grip.Width, grip.Height);
                }
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e);
                if (e.Button != MouseButtons.Left)
                    return;
                if (this.owner.closeButton && HasTitle && CloseBounds.Contains(e.Location))
                {
                    if (this.owner.current != null)
                        this.owner.current.enabled = false;
                    this.owner.HideTooltip();
                    return;
                }
                this.sizing = this.owner.resizable && GripBounds.Contains(e.Location);
                this.moving = !this.sizing && this.owner.moveVisibleTooltip;
                this.dragStart = MousePosition;
                this.dragBounds = Bounds;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                base.OnMouseMove(e);
                Point mouse = MousePosition;
                int dx = mouse.X - this.dragStart.X;
                int dy = mouse.Y - this.dragStart.Y;
                if (this.sizing)
                    Size = new Size(Math.Max(60, this.dragBounds.Width + dx), Math.Max(40, this.dragBounds.Height + dy));
                else if (this.moving)
                    Location = new Point(this.dragBounds.X + dx, this.dragBounds.Y + dy);
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                this.sizing = false;
                this.moving = false;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    this.titleFont.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
