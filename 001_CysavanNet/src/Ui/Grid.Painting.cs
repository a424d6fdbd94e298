/*
 * Paints the grid, maps points to grid regions, and exposes the grid's settings objects. OnPaint
 * splits the invalidated area into one or more rectangles and raises PaintRectangle for each.
 * Every OnPaintX method uses the same chain: subscribers run first, then the args' own PaintAll
 * draws the default look unless a subscriber set Handled. HitTest checks the top header band
 * first, then the scrollable row area, and returns a HitTestInfo value. Most settings objects live
 * on impl and some are created lazily. ShouldSerializeX methods compare settings with their
 * default values so the designer writes only changed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Resources;
using System.Runtime.Serialization;
using System.Security;
using System.Windows.Forms;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cysavan.Net.Internal;
using Cysavan.Net.Internal.Licensing;
using LicenseManager = Cysavan.Net.Internal.Licensing.LicenseManager;

using TypeConv = System.ComponentModel.TypeConverterAttribute;
using TypeConverterAttribute = System.ComponentModel.TypeConverterAttribute;
using ExpandableObjectConverter = System.ComponentModel.ExpandableObjectConverter;
using DesignerSerializationVisibility = System.ComponentModel.DesignerSerializationVisibility;
using Cfg=Cysavan.Net;

namespace Cysavan.Net.Ui
{
    public partial class Grid : System.Windows.Forms.Control, ISupportInitialize
    {
        /// <summary>
        /// The accessors are marked Synchronized, so adding and removing handlers locks on the grid
        /// instance. Every paint event below follows the same pattern around its private delegate
        /// field.
        /// </summary>
        public event EventHandler<PaintRectangleEventArgs> PaintRectangle
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintRectangleHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintRectangleHandler -= value; }
        }

        public event EventHandler<PaintColumnCaptionEventArgs> PaintColumnCaption
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintColumnCaptionHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintColumnCaptionHandler -= value; }
        }

        public event EventHandler<PaintGroupPanelEventArgs> PaintGroupPanel
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintGroupPanelHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintGroupPanelHandler -= value; }
        }

        public event EventHandler<PaintColumnPanelEventArgs> PaintColumnPanel
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintColumnPanelHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintColumnPanelHandler -= value; }
        }

        public event EventHandler<PaintCellEventArgs> PaintCell
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintCellHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintCellHandler -= value; }
        }

        public event EventHandler<PaintRowEventArgs> PaintRow
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintRowHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintRowHandler -= value; }
        }

        public event EventHandler<PaintGroupRowEventArgs> PaintGroupRow
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintGroupRowHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintGroupRowHandler -= value; }
        }

        public event EventHandler<PaintHierarchyEventArgs> PaintHierarchy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { paintHierarchyHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { paintHierarchyHandler -= value; }
        }

        /// <summary>
        /// Paints each stored clip rectangle, or the system clip rectangle, through
        /// OnPaintRectangle. It then does one-time parent-form discovery and license validation.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // A non-empty internalClipBounds array means each rectangle is painted separately
            // instead of e.ClipRectangle. A null or empty array falls back to the single system
            // clip rectangle.
            if (impl.internalClipBounds != null && impl.internalClipBounds.Length > 0)
                foreach (Rectangle r in impl.internalClipBounds)
                {
                    PaintRectangleEventArgs args = new PaintRectangleEventArgs(this, r, e.Graphics);
                    OnPaintRectangle(args);
                }
            else
            {
                PaintRectangleEventArgs args = new PaintRectangleEventArgs(this, e.ClipRectangle, e.Graphics);
                OnPaintRectangle(args);
            }
            // Cleared after use, so the next paint uses e.ClipRectangle unless impl stores new
            // bounds first.
            impl.internalClipBounds = null;
            {
                // Runs only once per grid. It walks up the parent chain to the nearest Form and
                // hands it to impl. The flag is set before the walk, so no later paint repeats it,
                // even if no Form was found.
                if (!impl.ParentFormChecked)
                {
                    impl.ParentFormChecked = true;
                    Control parent = this.Parent;
                    while (parent != null)
                    {
                        Form parentForm = parent as Form;
                        // Advancing parent before the check keeps the loop moving and ends it when
                        // the chain reaches null.
                        parent = parent.Parent;
                        if (parentForm != null)
                        {
                            impl.SetParentForm(parentForm);
                            break;
                        }
                    }
                }
                // With a debugger attached, validation runs on every paint. Otherwise the
                // design-mode check runs only once, guarded by designModeChecked.
                if (Debugger.IsAttached)
                    LicenseManager.Current.ValidateLicense(DebugLevel.DebuggerAttached);
                else if (!impl.designModeChecked && this.DesignMode)
                {
                    impl.designModeChecked = true;
                    LicenseManager.Current.ValidateLicense(DebugLevel.DesignMode);
                }
            }
        }
        /// <summary>
        /// With subscribers, the handlers get a PaintBackgroundEventArgs that carries Render and
        /// the original args, and PaintAll runs if none handled it. Without subscribers, the base
        /// Control background painting is used directly.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs args)
        {
            if (paintBackgroundHandler != null)
            {
                PaintBackgroundEventArgs e = new PaintBackgroundEventArgs(args.ClipRectangle, this, args.Graphics, this.Render, args);
                paintBackgroundHandler(this, e);
                if (!e.Handled)
                    e.PaintAll();
            }
            else base.OnPaintBackground(args);
        }
        /// <summary>
        /// Gives other internal code access to the base Control background painting, bypassing the
        /// override above.
        /// </summary>
        internal void DoPaintBackground(PaintEventArgs args)
        {
            base.OnPaintBackground(args);
        }
        /// <summary>
        /// Subscribers run first and may set Handled to suppress the default drawing done by
        /// PaintAll. The methods for group panel, column panel, caption, row, group row and
        /// hierarchy use the same order.
        /// </summary>
        protected virtual void OnPaintRectangle(PaintRectangleEventArgs args)
        {
            if (paintRectangleHandler != null)
                paintRectangleHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }
        protected virtual void OnPaintGroupPanel(PaintGroupPanelEventArgs args)
        {
            if (paintGroupPanelHandler != null)
                paintGroupPanelHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }
        protected virtual void OnPaintColumnPanel(PaintColumnPanelEventArgs args)
        {
            if (paintColumnPanelHandler != null)
                paintColumnPanelHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }
        protected virtual void OnPaintColumnCaption(PaintColumnCaptionEventArgs args)
        {
            if (paintColumnCaptionHandler != null)
                paintColumnCaptionHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }
        protected virtual void OnPaintRow(PaintRowEventArgs args)
        {
            if (paintRowHandler != null)
                paintRowHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }
        protected virtual void OnPaintGroupRow(PaintGroupRowEventArgs args)
        {
            if (paintGroupRowHandler != null)
                paintGroupRowHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }
        /// <summary>
        /// Uses a three-stage chain. Subscribers run first, then the cell's editor paints if it is
        /// a UITypeEditorEx that reports paint support, then PaintAll runs. Any stage can stop the
        /// later ones by setting Handled.
        /// </summary>
        protected virtual void OnPaintCell(PaintCellEventArgs args)
        {
            if (paintCellHandler != null)
                paintCellHandler(this, args);

            if (!args.Handled)
            {
                // The as cast yields null for editors of other types, so those cells skip the
                // editor stage.
                Editors.UITypeEditorEx editor = args.Cell.Editor as Editors.UITypeEditorEx;

                if (editor != null && editor.GetPaintCellSupported())
                    editor.PaintCell(args);
            }

            if (!args.Handled)
                args.PaintAll();
        }
        protected virtual void OnPaintHierarchy(PaintHierarchyEventArgs args)
        {
            if (paintHierarchyHandler != null)
                paintHierarchyHandler(this, args);
            if (!args.Handled)
                args.PaintAll();
        }


        /// <summary>
        /// Created on first access and cached on impl. The same instance is returned afterwards,
        /// and HitTest uses it to locate columns inside rows.
        /// </summary>
        [Browsable(false)]
        public GridHitTests HitTests
        {
            get
            {
                if (impl.hitTests == null)
                    impl.hitTests = new GridHitTests(this);
                return impl.hitTests;
            }
        }


        /// <summary>
        /// The first match wins, so the order of the checks decides overlapping zones. Within a
        /// column, the separator strip at the right edge wins over the filter-icon strip, which
        /// wins over the plain column area.
        /// </summary>
        [Browsable(false)]
        public HitTestInfo HitTest(Point pt)
        {
            // Only the first header counts as the top header band. If there are no headers, or the
            // first one is hidden, the check goes straight to the row area.
            Header header = this.Headers.Count > 0 ? this.Headers[0] : null;
            if (header != null && header.Visible)
            {
                // The level-0 indent is the horizontal offset where column captions start. X
                // values left of it are the header selector.
                int indent = PaintHelper.HierarchicalIndent(this, 0);
                if (pt.Y >= 0 && pt.Y < header.Height)
                {
                    if (pt.X < 0 || pt.X >= this.ClientRectangle.Width)
                        return HitTestInfo.OutsideGrid;
                    if (pt.X >= 0 && pt.X < indent)
                        return HitTestInfo.HeaderSelector;
                    else if (pt.X >= indent)
                    {
                        // Column lookup works in header coordinates, so the indent is subtracted
                        // from pt.X first.
                        Column col = header.impl.HitTest(pt.X - indent);
                        if (col != null)
                            if (!header.GroupingEnabled || pt.Y >= header.GroupPanelHeight)
                            {
                                Header.Impl.XVector xv = header.impl.GetVisibleXVector(col);
                                // Example: a column at xv.X 100 with Width 80 has its right edge
                                // at 180. A point at header X of 180 minus separatorWidth or more
                                // is a separator if the column is resizable. Otherwise a point at
                                // 180 minus columnFilterIconWidth or more is the filter icon when
                                // filtering applies.
                                if (col.Resizable && pt.X - indent >= xv.X + xv.Width - Impl.separatorWidth)
                                    return HitTestInfo.ColumnSeparator;
                                else if (Helper.CanShowColumnFilter(col) && pt.X - indent >= xv.X + xv.Width - Impl.columnFilterIconWidth)
                                    return HitTestInfo.ColumnFilterIcon;
                                else
                                    return HitTestInfo.Column;
                            }
                        // Inside the group panel band, each column's grouped-column bounds are
                        // tested; a null group means the top header. A point matching no column is
                        // reported as the empty group panel.
                        if (pt.Y >= 0 && pt.Y < (header.GroupingEnabled ? header.GroupPanelHeight : 0))
                        {
                            foreach (Column column in header)
                            {
                                Rectangle r = Helper.GetGroupedColumnBounds(this, column, null);
                                if (r.Contains(pt))
                                {
                                    if (column.Resizable && r.Right - pt.X <= Impl.separatorWidth)
                                        return HitTestInfo.ColumnSeparator;
                                    else if (Helper.CanShowColumnFilter(column) && r.Right - pt.X <= Impl.columnFilterIconWidth)
                                        return HitTestInfo.ColumnFilterIcon;
                                    return HitTestInfo.GroupedColumn;
                                }
                            }
                            return HitTestInfo.HeaderGroupPanel;
                        }
                    }
                    // Reached when the point is in the header band but right of all columns, or in
                    // no other header zone.
                    return HitTestInfo.HeaderEmptyRight;
                }
            }
            // Points outside the scrollable layout bounds, such as the header band of a hidden
            // header, end as OutsideGrid.
            IContextLayout scrollArea = impl.GridLayout.ScrollableLayout;
            if (scrollArea.Bounds.Contains(pt))
            {
                int selectorWidth = this.RowSelector.Visible ? this.RowSelector.Width : 0;
                // The row layout locates the node by Y alone. No node at that Y gives EmptyBottom.
                Node node = Rows.PrivateContext.Layout.HitTest(pt.Y);
                Row row = node != null ? node.Row : null;
                if (row != null)
                    if (pt.Y < row.Bounds.Top)
                    {
                        Row group = row.Parent;
                        Header headerPanel = row.Header;
                        if (group != null && headerPanel != null)
                        {
                            if (pt.X >= 0 && pt.X < selectorWidth)
                                return HitTestInfo.HeaderSelector;
                            else if (pt.X < group.Bounds.Left)
                                return HitTestInfo.HeaderHierarchicalIndent;
                            else
                            {
                                // The nested header normally starts at the parent's bottom. If the
                                // parent has zero height, top is raised to at least the first
                                // visible row's top minus the header height. Example: parent
                                // bottom 0, first visible row top 120, header height 40 gives top
                                // 80.
                                int top = row.Parent.Bounds.Bottom;
                                Row firstVisible;
                                Rectangle parentBounds = row.Parent.Bounds;
                                if (parentBounds.Height == 0 &&
                                    (firstVisible = Rows.PrivateContext.Layout.FirstVisibleIndex >= 0 && Rows.PrivateContext.Layout.FirstVisibleIndex < Rows.Count ? Rows[Rows.PrivateContext.Layout.FirstVisibleIndex] : null) != null)
                                    top = Math.Max(top, firstVisible.Bounds.Top - headerPanel.Height);
                                // The first GroupPanelHeight pixels of the nested header are its
                                // group panel when grouping is enabled. Below that come its column
                                // captions.
                                if (pt.Y >= top && pt.Y < top + (headerPanel.GroupingEnabled ? headerPanel.GroupPanelHeight : 0))
                                {
                                    foreach (Column column in headerPanel)
                                    {
                                        Rectangle r = Helper.GetGroupedColumnBounds(this, column, group);
                                        if (r.Contains(pt))
                                        {
                                            if (column.Resizable && r.Right - pt.X <= Impl.separatorWidth)
                                                return HitTestInfo.ColumnSeparator;
                                            else if (Helper.CanShowColumnFilter(column) && r.Right - pt.X <= Impl.columnFilterIconWidth)
                                                return HitTestInfo.ColumnFilterIcon;
                                            else
                                                return HitTestInfo.GroupedColumn;
                                        }
                                    }
                                    return HitTestInfo.HeaderGroupPanel;
                                }
                                else
                                {
                                    // Nested captions are offset by the indent of the row's real
                                    // level, not level 0 as in the top header.
                                    int indent = PaintHelper.HierarchicalIndent(this, row.node.RealLevel);
                                    Column col = headerPanel.impl.HitTest(pt.X - indent);
                                    if (col != null)
                                    {
                                        Header.Impl.XVector xv = headerPanel.impl.GetVisibleXVector(col);

                                        if (col.Resizable && pt.X - indent >= xv.X + xv.Width - Impl.separatorWidth)
                                            return HitTestInfo.ColumnSeparator;
                                        else if (Helper.CanShowColumnFilter(col) && pt.X - indent >= xv.X + xv.Width - Impl.columnFilterIconWidth)
                                            return HitTestInfo.ColumnFilterIcon;
                                        else return HitTestInfo.Column;
                                    }
                                    return HitTestInfo.HeaderEmptyRight;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The row selector strip is checked first. Its bottom separatorWidth
                        // pixels count as a row separator only when the selector is resizable.
                        if (pt.X >= 0 && pt.X < selectorWidth)
                        {
                            Rectangle rowBounds = row.Bounds;
                            if (this.RowSelector.Resizable && pt.Y >= rowBounds.Bottom - Impl.separatorWidth && pt.Y < rowBounds.Bottom)
                                return HitTestInfo.RowSeparator;
                            return HitTestInfo.RowSelector;
                        }

                        // Checked in order: expand button, then hierarchical indent, then group
                        // row. A group row never reports cells, even where columns lie under the
                        // point.
                        Rectangle rect = row.ExpandButtonBounds;
                        if (rect.Contains(pt))
                            return HitTestInfo.ExpansionButton;

                        rect = row.HierarchicalIndent;
                        if (rect.Contains(pt))
                            return HitTestInfo.RowHierarchicalIndent;

                        if (row.node.IsGroup)
                            return HitTestInfo.GroupRow;

                        Header rowHeader = row.Header;
                        if (rowHeader != null)
                        {
                            int x;
                            // ColumnTest also returns x, the point's offset inside the found
                            // column. Example: Width 80 and x 78 leave 2 pixels to the edge, which
                            // is a vertical separator if 2 is below separatorWidth.
                            Column col = this.HitTests.ColumnTest(rowHeader, pt, out x);
                            if (col != null)
                            {
                                if (col.Resizable && x <= col.Width && col.Width - x < Impl.separatorWidth)
                                    return HitTestInfo.CellVerticalSeparator;

                                Rectangle rowBounds = row.Bounds;
                                if (this.RowSelector.Resizable && pt.Y >= rowBounds.Bottom - Impl.separatorWidth && pt.Y < rowBounds.Bottom)
                                    return HitTestInfo.CellHorizontalSeparator;
                                return HitTestInfo.Cell;
                            }
                            // The point is inside the row but right of every column. A row with no
                            // header falls through to OutsideGrid.
                            return HitTestInfo.RowEmptyRight;
                        }
                    }
                else
                    return HitTestInfo.EmptyBottom;
            }
            // Also reached for nested-header points whose row has no parent group or no header.
            return HitTestInfo.OutsideGrid;
        }
        #region Behavior
        #region Appearance

        /// <summary>
        /// Specifies appearance of the grid. This appearance can be redefined for headers, columns, rows or in cells
        /// </summary>
        [Category("Appearance"), Description("Specifies appearance of the grid. This appearance can be redefined for headers, columns, rows or in cells"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), RefreshProperties(RefreshProperties.All)]
        public GridAppearance Appearance
        {
            // Returns impl's single appearance instance, so changes made through it act on the
            // grid directly.
            get { return impl.gridAppearance; }
        }

        /// <summary>
        /// Specifies appearance of the grid. This appearance can be redefined for headers, columns, rows or in cells
        /// </summary>
        [Description("Specifies appearance of the grid. This appearance can be redefined for headers, columns, rows or in cells"), TypeConverter(typeof(ExpandableObjectConverter))]
        public sealed partial class GridAppearance
        {
            /// <summary>
            /// Per-region appearance proxies for group rows, even rows, odd rows, the group panel
            /// and the column panel. Being readonly, the references stay fixed for the object's
            /// lifetime.
            /// </summary>
            readonly ProxyAppearance _groupRowAppearance, _evenAppearance, _oddAppearance, _groupPanelAppearance, _columnPanelAppearance;
            readonly ProxyImageSettings _groupRowImageSettings;
            readonly ProxyTextSettings _groupRowTextSettings;
            /// <summary>
            /// Grid line flags are the only mutable state among these fields.
            /// </summary>
            bool _verticalLines, _horizontalLines, _verticalFullSizeLines;
            /// <summary>
            /// Back-reference to the owning grid's impl, which is also passed when a default
            /// instance is built for comparison.
            /// </summary>
            readonly Impl _gridImpl;
        }

        [Description("Occurs when the grid's appearance is changed.")]
        public event EventHandler<EventArgs> AppearanceChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { appearanceChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { appearanceChangedHandler -= value; }
        }
        /// <summary>
        /// Raises AppearanceChanged with empty args; nothing happens when there are no subscribers.
        /// </summary>
        protected virtual void OnAppearanceChanged()
        {
            if (appearanceChangedHandler != null)
                appearanceChangedHandler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Builds a fresh default GridAppearance on the same impl and compares it with the current
        /// one. Serialization therefore depends on GridAppearance's Equals override.
        /// </summary>
        bool ShouldSerializeAppearance()
        {
            return !object.Equals(new GridAppearance(this.impl), this.Appearance);
        }
        #endregion
        #region Serialization

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GridSerializationState SerializationState
        {
            get
            {
                // Builds a new snapshot on every read, so two reads give different objects.
                return new GridSerializationState(this);
            }
            set
            {
                // A null state is ignored and leaves the grid unchanged.
                if (value != null)
                {
                    this.Appearance.SerializationState = value.GridAppearanceState;
                    this.RowSelector.Visible = value.RowSelectorVisible;
                    this.RowSelector.Width = value.RowSelectorWidth;
                    this.RowSelector.Resizable = value.RowSelectorResizable;
                    // A null or empty string resets the selector appearance to null. Otherwise the
                    // string is parsed by AppearanceConverter in the invariant culture.
                    this.RowSelector.Appearance = !string.IsNullOrEmpty(value.RowSelectorAppearance) ? (Cfg.Ui.Appearance)new Cfg.TypeConverters.AppearanceConverter().ConvertFromInvariantString(value.RowSelectorAppearance) : null;

                    // All existing headers are dropped before the rebuild, so the state fully
                    // replaces them.
                    this.Headers.Clear();
                    List<SerializationIndexInfo> list = new List<SerializationIndexInfo>();

                    foreach (Header.HeaderSerializationState hss in value.HeaderStates)
                    {
                        Header h = new Header();
                        h.SerializationState = hss;
                        list.Add(new SerializationIndexInfo(hss.Level, h));
                    }

                    // Entries are sorted ascending by Id, built from each header state's Level, so
                    // headers are added in level order. List.Sort is not stable, so headers with
                    // equal Ids may end up in any relative order.
                    list.Sort(delegate(SerializationIndexInfo x, SerializationIndexInfo y)
                    {
                        if (x.Id < y.Id)
                            return -1;
                        if (x.Id > y.Id)
                            return 1;
                        return 0;
                    });

                    foreach (SerializationIndexInfo ii in list)
                        this.Headers.Add(ii.Header);
                }
            }
        }
        /// <summary>
        /// Any non-empty value other than "False", compared case-insensitively, gives true.
        /// Examples: "FALSE" gives false, "no" gives true, and null or empty gives defaultValue.
        /// </summary>
        static bool ParseToBool(string sValue, bool defaultValue)
        {
            bool value = defaultValue;
            if (!string.IsNullOrEmpty(sValue))
                value = string.Compare(false.ToString(CultureInfo.InvariantCulture), sValue, true, CultureInfo.InvariantCulture) != 0;
            return value;
        }
        /// <summary>
        /// NumberStyles.Number accepts a sign, surrounding whitespace and thousands separators, so
        /// "1,000" gives 1000. A failed parse restores defaultValue, because TryParse sets value to
        /// 0 on failure.
        /// </summary>
        static int ParseToInt(string sValue, int defaultValue)
        {
            int value = defaultValue;
            if (!string.IsNullOrEmpty(sValue))
                if (!int.TryParse(sValue, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    value = defaultValue;
            return value;
        }
        #endregion
        #region Focus

        /// <summary>
        /// Focus behavior settings
        /// </summary>
        [Category("Behavior"), Description("Focus settings"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Editor("Cysavan.Net.Design.FocusEditor,Cysavan.Net.Design,Culture=neutral,Version=2.5.1.40258,PublicKeyToken=4427dced42249680", typeof(UITypeEditor))]
        public GridFocus FocusSettings
        {
            // Returns impl's focus settings object; it is never null here.
            get { return impl.gridFocus; }
        }
        /// <summary>
        /// Getter: gets currently focused row (if any)
        /// Setter: focuses specified row
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Row FocusedRow
        {
            get
            {
                // The context stores the focused row as an index. The value -1, or any index
                // outside Rows, reads back as null.
                int index = impl.ScrollableContext.FocusedRow;
                if (index < 0 || index >= this.Rows.Count)
                    return null;
                return Rows[index];
            }
            set
            {
                // Null clears focus by storing index -1. A row is focused through its own Focused
                // property, not by setting the index directly.
                if (value == null)
                    impl.ScrollableContext.FocusedRow = -1;
                else
                    value.Focused = true;
            }
        }

        /// <summary>
        /// This event occurs when the currently focused row is changed
        /// </summary>
        public event EventHandler<FocusedRowEventArgs> FocusedRowChanged
        {
            // Handlers are stored directly on impl's delegate fields, without the Synchronized
            // attribute used by the paint events.
            add { impl.internalFocusedRowChanged += value; }
            remove { impl.internalFocusedRowChanged -= value; }
        }
        /// <summary>
        /// Event raised when the focus mode is changed
        /// </summary>
        public event EventHandler<EventArgs> FocusModeChanged
        {
            add { impl.internalFocusModeChanged += value; }
            remove { impl.internalFocusModeChanged -= value; }
        }

        /// <summary>
        /// Defaults are the color ARGB(10, 10, 36, 106), FocusMode.Row and PaintFocus true. Any
        /// difference makes the designer write the settings.
        /// </summary>
        bool ShouldSerializeFocusSettings()
        {
            return !object.Equals(Color.FromArgb(10, 10, 36, 106), this.FocusSettings.Color)
                || !object.Equals(FocusMode.Row, this.FocusSettings.Mode)
                || !this.FocusSettings.PaintFocus;
        }
        #endregion
        #region Edit

        /// <summary>
        /// Settings controlling edit behavior
        /// </summary>
        [Category("Behavior"), Description("Edit settings"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridEditInPlace EditInPlace
        {
            // Created on first access through a null-coalescing assignment and cached on impl.
            get { return impl.editInPlace ?? (impl.editInPlace = new GridEditInPlace(this)); }
        }
        public event EventHandler<ValidateCellEventArgs> ValidateCell
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { validateCellHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { validateCellHandler -= value; }
        }
        /// <summary>
        /// Handlers can inspect or change the ValidateCellEventArgs; nothing happens with no
        /// subscribers.
        /// </summary>
        protected virtual void OnValidateCell(ValidateCellEventArgs e)
        {
            if (validateCellHandler != null)
                validateCellHandler(this, e);
        }
        /// <summary>
        /// Defaults are every flag true except AlwaysShowDropButtons, which is false, and
        /// HotFrameColor Blue.
        /// </summary>
        bool ShouldSerializeEditInPlace()
        {
            return !this.EditInPlace.NavigationEnabled
                || !this.EditInPlace.Enabled
                || !this.EditInPlace.HotFrameEnabled
                || !object.Equals(this.EditInPlace.HotFrameColor, Color.Blue)
                || this.EditInPlace.AlwaysShowDropButtons
                || !this.EditInPlace.AdjustAfterEdit
                || !this.EditInPlace.DropDownTextEditor;
        }

        #endregion
        #region Header context menu
        /// <summary>
        /// Context menu of the headers
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContextMenuStrip HeaderContextMenu
        {
            // The menu is created by InitializeComponent and owned by the components container.
            get { return _headerContextMenu; }
        }

        #endregion
        #region Data Binding
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GridDataObjects DataObjects
        {
            get
            {
                // Created on first access and cached on impl.
                if (impl._gridDataObjects == null)
                    impl._gridDataObjects = new GridDataObjects(this);
                return impl._gridDataObjects;
            }
        }
        #endregion
        #endregion
        #region Designer
        /// <summary>
        /// Editing is stopped before anything is released. Tooltips are disposed and the field
        /// nulled, so a later Tooltips read would create a new instance. Then the components
        /// container, impl and the base control are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.impl.StopEdit();

                if (impl._tooltips != null)
                {
                    impl._tooltips.Dispose();
                    impl._tooltips = null;
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                impl.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// The header context menu is created with the components container as owner, so
        /// components.Dispose in Dispose releases it. Layout is suspended while its properties are
        /// set.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._headerContextMenu = new Grid.HeaderContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // _headerContextMenu
            // 
            this._headerContextMenu.Name = BabelEncrypt.DecryptString("", 61509);
            this._headerContextMenu.Size = new System.Drawing.Size(0, 0);
            this.ResumeLayout(false);

        }
        #endregion
        #region Selection

        /// <summary>
        /// Gets object specifying behavior of rows selection
        /// </summary>
        [Category("Behavior"), Description("Selection settings"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Editor("Cysavan.Net.Design.SelectionEditor,Cysavan.Net.Design,Culture=neutral,Version=2.5.1.40258,PublicKeyToken=4427dced42249680", typeof(UITypeEditor))]
        public GridSelection Selection
        {
            // Returns impl's selection settings object.
            get { return impl.gridSelection; }
        }

        /// <summary>
        /// Defaults are the color ARGB(80, 10, 36, 106), every flag true, and a lasso color of Red
        /// at alpha 60.
        /// </summary>
        bool ShouldSerializeSelection()
        {
            return !object.Equals(this.Selection.Color, Color.FromArgb(80, 10, 36, 106))
                || !this.Selection.Enabled
                || !this.Selection.MultipleEnabled
                || !this.Selection.Sorted
                || !this.Selection.LassoSelectionEnabled
                || !object.Equals(this.Selection.LassoSelectionColor, Color.FromArgb(60, Color.Red));
        }
        #endregion
        #region Data

        /// <summary>
        /// Gets or sets data source object.
        /// </summary>

        [Category("Data")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Data source that the grid is displaying data for")]
        [AttributeProvider(typeof(System.ComponentModel.IListSource))]
        public object DataSource
        {
            // Each setter rebinds through SetDataSource with the other property's current value
            // and the design-mode flag. Setting both DataSource and DataMember therefore binds
            // twice.
            get { return impl.DataSource; }
            set { impl.SetDataSource(value, this.DataMember, this.DesignMode); }
        }

        [Category("Data"), Description("Name of the list or table in the data source for which the grid is displaying data")]
        public string DataMember
        {
            get { return impl.DataMember; }
            set { impl.SetDataSource(this.DataSource, value, this.DesignMode); }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<Row> DataSourceRows
        {
            // Exposes impl's bound rows as stored there.
            get { return impl.BoundRows; }
        }

        [Category("Data"), Description("Data source properties"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridDataConnection DataConnection
        {
            get { return impl.DataConnection; }
        }

        /// <summary>
        /// ISupportInitialize calls are passed through to impl, which controls what happens between
        /// BeginInit and EndInit.
        /// </summary>
        public void BeginInit()
        {
            impl.BeginInit();
        }
        public void EndInit()
        {
            impl.EndInit();
        }
        bool ShouldSerializeDataConnection()
        {
            // Defaults are AllowEdit and AllowNew true and AllowRemove false.
            return !this.DataConnection.AllowEdit || !this.DataConnection.AllowNew || this.DataConnection.AllowRemove;
        }
        bool ShouldSerializeDataMember()
        {
            // Only a non-empty member name is written.
            return !string.IsNullOrEmpty(impl.DataMember);
        }
        bool ShouldSerializeDataSource()
        {
            // Only a non-null data source is written.
            return this.DataSource != null;
        }
        #endregion
        /// <summary>
        /// Gets cell tooltip settings
        /// </summary>
        [Category("Appearance"), Description("Cell tooltip settings"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridTooltips Tooltips
        {
            // Created on first access and cached on impl. Dispose nulls the field, so a read after
            // Dispose builds a new instance.
            get
            {
                if (impl._tooltips == null)
                    impl._tooltips = new GridTooltips(this);
                return impl._tooltips;
            }
        }
        /// <summary>
        /// Defaults include an Orange frame color, a MiddleRight image alignment, a 10000 ms
        /// duration, TopRight orientation and every flag true. The image and color checks are left
        /// to the tooltips object.
        /// </summary>
        bool ShouldSerializeTooltips()
        {
            return !object.Equals(this.Tooltips.CellFrameColor, Color.Orange)
                || !this.Tooltips.CellFrameEnabled
                || this.Tooltips.ShouldSerializeCellMessageImage()
                || !object.Equals(this.Tooltips.CellMessageImageAlignment, System.Drawing.ContentAlignment.MiddleRight)
                || !this.Tooltips.CellMessageImageEnabled
                || !object.Equals(this.Tooltips.TooltipDuration, TimeSpan.FromMilliseconds(10000))
                || !this.Tooltips.TooltipEnabled
                || !this.Tooltips.IsBalloon
                || !object.Equals(this.Tooltips.Orientation, System.Drawing.ContentAlignment.TopRight)
                || this.Tooltips.ShouldSerializeTooltipColor();
        }
    }
}
