/*
 * Builds and runs the right-click menu of a grid header. Configure rebuilds every item from the
 * header's state at the clicked point. It adds a settings entry, then group-panel and
 * group/ungroup entries when grouping is on, sort entries for the column under the point, a
 * clear-all-sort entry, and a checkable entry for each configurable column. Each nested item class
 * holds its column or header and applies its change in OnClick. OnItemClicked records the clicked
 * item so OnClosing can keep the menu open after a column-visibility toggle, which lets several
 * columns be shown or hidden in one visit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Internal.EditInPlace;
using Cysavan.Net.Properties;

namespace Cysavan.Net.Ui
{
    public partial class Grid
    {
        /// <summary>
        /// Built on a container so that, as ContextMenuStrip does, the menu is disposed together
        /// with that container.
        /// </summary>
        private sealed class HeaderContextMenuStrip : ContextMenuStrip
        {
            public HeaderContextMenuStrip(IContainer container) : base(container)
            {
            }

            public void Configure(Header header, Point location)
            {
                int columnIndex;
                // Hit-tests the point against the header's columns; col is null when the point is
                // over no column, and then every column-specific entry below is left out.
                Column col = header.Grid.HitTests.ColumnTest(header, location, out columnIndex);
                
                // Items from any earlier Configure call are dropped, so the menu mirrors the
                // current grouping, sort and visibility state each time.
                Items.Clear(); 
                
                Items.Add(new ToolStripHeaderConfigurator(header));
                Items.Add(new ToolStripSeparator());

                
                if(header.GroupingEnabled)
                {
                    Items.Add(new ToolStripGroupBoxPanel(header));
                    // Grouping by a column is offered only when it is both groupable and
                    // configurable.
                    if(col!=null && col.Groupable && col.Configurable)
                    {
                        // The caption is fixed when the menu is built, from the state at that
                        // moment: an ungrouped column offers grouping, a grouped one offers
                        // ungrouping.
                        string groupSwitcherStatus = (!col.Grouped) ? String.Format("Сгруппировать \"{0}\"", col.Name) : String.Format("Разгруппировать \"{0}\"", col.Name);
                        Items.Add(new ToolStripMenuItem(groupSwitcherStatus, null, (sender, e) => 
                        {
                            // The lambda reads col.Grouped at click time; grouping also hides the
                            // column and ungrouping shows it again.
                            if (!col.Grouped)
                            {
                                col.Grouped = true;
                                col.Visible = false;
                            }
                            else
                            {
                                col.Grouped = false;
                                col.Visible = true;
                            }
                        }));
                    }
                    
                    Items.Add(new ToolStripSeparator());
                }

                bool hasSortOperations = false;
                if(col!=null && col.Sortable && col.Configurable)
                {
                    // Only directions the column is not already in are offered: an unsorted column
                    // gets both, an ascending one only descending, a descending one only
                    // ascending. Any other value adds no item but still counts as a sort operation
                    // below.
                    switch(col.SortDirection)
                    {
                        case SortDirection.Undefined:
                            Items.Add(new ToolStripColumnSort(col, SortDirection.Ascending));
                            Items.Add(new ToolStripColumnSort(col, SortDirection.Descending));
                            break;
                        case SortDirection.Ascending:
                            Items.Add(new ToolStripColumnSort(col, SortDirection.Descending));
                            break;
                        case SortDirection.Descending:
                            Items.Add(new ToolStripColumnSort(col, SortDirection.Ascending));
                            break;
                    }

                    hasSortOperations = true;
                }

                // Clear-all appears only if at least one sorted column is configurable; a sort
                // made up only of non-configurable columns gets no clear-all entry here.
                if (header.SortedColumns.Count > 0)
                {
                    bool hasConfigurable = false;

                    foreach (Column column in header.SortedColumns)
                        if (column.Configurable)
                        {
                            hasConfigurable = true;
                            break;
                        }

                    if (hasConfigurable)
                    {
                        hasSortOperations = true;
                        Items.Add(new ToolStripRemoveSort(header));
                    }
                }
                
                // The separator is added only after some sort entry, so an empty sort section
                // leaves no separator.
                if (hasSortOperations)
                {
                    Items.Add(new ToolStripSeparator());
                }
                
                // One checkable entry per configurable column, in the header's column order.
                foreach (Column column in header.Columns)
                {
                    if (column.Configurable)
                    {
                        Items.Add(new ToolStripColumn(column));
                    }
                }
            }
            
            #region item handlers

            /// <summary>
            /// Non-null only while base.OnItemClicked runs, so OnClosing, reached from that click,
            /// can tell which item triggered the close.
            /// </summary>
            private ToolStripItem _clickedItem;

            protected override void OnItemClicked(ToolStripItemClickedEventArgs e)
            {
                // The finally block clears the field even if a click handler throws, so a later
                // close is not taken for a column toggle.
                try
                {
                    _clickedItem = e.ClickedItem;
                    base.OnItemClicked(e);
                }
                finally
                {
                    _clickedItem = null;
                }
            }

            protected override void OnClosing(ToolStripDropDownClosingEventArgs e)
            {
                // Only a close caused by clicking a column-visibility item is cancelled; other
                // items, and any other close reason, close the menu.
                if (ToolStripDropDownCloseReason.ItemClicked.Equals(e.CloseReason)
                    && _clickedItem is ToolStripColumn)
                {
                    e.Cancel = true;
                }
            }

            #endregion
            private sealed class ToolStripColumn : ToolStripMenuItem
            {
                private readonly Column _column;

                /// <summary>
                /// The caption is the column name, and the check mark starts at the column's
                /// current visibility.
                /// </summary>
                public ToolStripColumn(Column column) : base(column.Name)
                {
                    _column = column;
                    Checked = column.Visible;
                    // CheckOnClick makes base.OnClick flip Checked, and OnClick then copies the
                    // new value to the column.
                    CheckOnClick = true;
                }
                protected override void OnClick(EventArgs e)
                {
                    // base.OnClick has to run first: it toggles Checked, and the column's
                    // visibility is taken from the toggled value.
                    base.OnClick(e);
                    _column.Visible = Checked;
                    // Mono closes the menu from the click itself, after OnItemClicked: it is opened
                    // again where it stood, with this item still selected, so that it keeps the keyboard
                    // and closes on Esc or outside.
                    if (!Owner.Visible) ((ToolStripDropDown)Owner).Show(Owner.Location);
                    Select();
                }

                protected override void OnMouseUp(MouseEventArgs e)
                {
                    // Mono's base hides the menu on every release; a column item only repaints.
                    Invalidate();
                }
            }
            
            /// <summary>
            /// Menu entry that sets one column's sort direction.
            /// </summary>
            private sealed class ToolStripColumnSort : ToolStripMenuItem
            {
                private readonly Column _column;
                private readonly SortDirection _direction;

                public ToolStripColumnSort(Column column, SortDirection direction) : base(column.Name)
                {
                    _column = column;
                    _direction = direction;

                    // Caption and icon follow the direction; Undefined gets a caption but no icon,
                    // and Configure only ever creates Ascending and Descending entries.
                    switch(direction)
                    {
                        case SortDirection.Ascending:
                            Text = String.Format("Сортировать {0} по возрастанию", column.Name); this.Image = Resources.sort_ascending; break;
                        case SortDirection.Descending:
                            Text = String.Format("Сортировать {0} по убыванию", column.Name); this.Image = Resources.sort_descending; break;
                        case SortDirection.Undefined:
                            Text = String.Format("Убрать сортировку по {0}", column.Name); break;
                    }
                }

                protected override void OnClick(EventArgs e)
                {
                    base.OnClick(e);

                    // A real direction first clears every sorted column, so the clicked column
                    // becomes the only sort key; Undefined skips the clear and resets just this
                    // column.
                    if (!SortDirection.Undefined.Equals(_direction))
                    {
                        // выполнить сброс всех сортируемых столбцов
                        _column.Header.SortedColumns.Clear();
                    }
                    _column.SortDirection = _direction;
                }
            }

            private sealed class ToolStripGroupBoxPanel : ToolStripMenuItem
            {
                private readonly Header _header;

                public ToolStripGroupBoxPanel(Header header) : base("Отобразить область группировки")
                {
                    _header = header;
                    // Checked only when grouping is on and the panel currently has a non-zero
                    // height.
                    Checked = header.GroupingEnabled && header.GroupPanelHeight > 0;
                    CheckOnClick = true;
                }

                protected override void OnClick(EventArgs e)
                {
                    base.OnClick(e);

                    if(_header.GroupingEnabled)
                        _header.GroupPanelHeight = Checked ? Math.Max(_header.GroupPanelHeight, Preferences.Grid.GroupPanelHeight) : 0;
                }
            }

            private sealed class ToolStripHeaderConfigurator : ToolStripMenuItem
            {
                private readonly Header _header;

                public ToolStripHeaderConfigurator(Header header) : base("Настройки таблицы")
                {
                    this._header = header;
                    this.Image = Resources.icon_gears;
                }

                protected override void OnClick(EventArgs e)
                {
                    base.OnClick(e);
                    // Passes this entry's header to ColumnConfiguratorForm.ShowConfugurator after
                    // the base click handling.
                    ColumnConfiguratorForm.ShowConfugurator(this._header);
                }
            }

            private sealed class ToolStripRemoveSort : ToolStripMenuItem
            {
                private readonly Header _header;

                public ToolStripRemoveSort(Header header) : base("Убрать всю сортировку")
                {
                    _header = header;
                }

                protected override void OnClick(EventArgs e)
                {
                    base.OnClick(e);
                    // Clears every sorted column, configurable or not, unlike Configure's check
                    // for showing this entry.
                    _header.SortedColumns.Clear();
                }
            }
        }
    }
}
