/*
 * Offers a drop-down editor that lists each distinct trimmed, non-empty cell text of one grid
 * column, lets the user pick one, and returns a filter that keeps only rows with that text.
 * EditValue takes the column from the incoming value and walks every row, descending through group
 * rows via PopulateRecursively. It then sorts the texts, puts a leading entry at index 0 that
 * means no filter, and shows them in a ListBox. The chosen text and the drop-down size stay in
 * fields, so the same editor instance preselects the last choice and reopens at the last size.
 */
namespace Cysavan.Net.Filters {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using Cysavan.Net;
    using Cysavan.Net.Ui;
    public class ValueEqualityDropdownFilter : UITypeEditor {
        /// <summary>
        /// Kept between calls: when the edited value is not a Column, the column from the previous
        /// call is reused.
        /// </summary>
        private Column column;
        private string selectedText;
        private Nullable<Size> size;
        public ValueEqualityDropdownFilter() {
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
            if (value is Column) {
                column = (Column)value;
            }
            IWindowsFormsEditorService service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (service != null) {
                Header header = column == null ? null : column.Header;
                Grid grid = header == null ? null : header.Grid;
                if (grid != null) {
                    // Used only as a set of keys (each value equals its key), so a text seen in
                    // several rows is listed once.
                    Dictionary<object, object> texts = new Dictionary<object, object>();
                    foreach (Row row in grid.Nodes) {
                        PopulateRecursively(row, texts);
                    }
                    using (ListBox list = new ListBox()) {
                        // Every key added is a string, so copying the object keys into a string[]
                        // through array covariance succeeds.
                        string[] values = new string[texts.Keys.Count];
                        texts.Keys.CopyTo(values, 0);
                        List<string> sortedTexts = new List<string>(values);
                        // string.CompareTo compares using the current culture, so the list order
                        // follows that culture's rules.
                        sortedTexts.Sort(delegate(string x, string y) {
                            return x.CompareTo(y);
                        });
                        list.Items.AddRange(sortedTexts.ToArray());
                        // Index 0 is the "no filter" entry; choosing it sets selectedText to null,
                        // which makes EditValue return null.
                        list.Items.Insert(0, BabelEncrypt.DecryptString("", 60730));
                        // When the remembered text is null or no longer present, SelectedItem
                        // stays null, and the check below falls back to index 0.
                        list.SelectedItem = selectedText;
                        if (list.SelectedItem == null) {
                            list.SelectedIndex = 0;
                        }
                        // The handler is attached after the initial selection so that preselecting
                        // does not close the drop-down at once.
                        list.SelectedIndexChanged += delegate(object sender, EventArgs e) {
                            if (list.SelectedIndex >= 0) {
                                if (list.SelectedIndex > 0) {
                                    selectedText = list.SelectedItem as string;
                                }
                                else {
                                    selectedText = null;
                                }
                                service.CloseDropDown();
                            }
                        };
                        // The drop-down is resizable, so a size the user set last time is reused;
                        // on first use only the width is set, to the column width.
                        if (this.size != null) {
                            list.Size = this.size.Value;
                        }
                        else {
                            list.Width = column.Width;
                        }
                        // Blocks until CloseDropDown is called from the handler or the user
                        // dismisses the drop-down, after which the final size is stored.
                        service.DropDownControl(list);
                        this.size = list.Size;
                    }
                }
            }
            // With no editor service or no grid, the result still depends on the text remembered
            // from an earlier call.
            if (column == null || string.IsNullOrEmpty(selectedText)) {
                return null;
            }
            return new Filter(column, selectedText);
        }
        /// <summary>
        /// Group rows only contribute through their children; leaf rows add their cell text after
        /// trimming, skipping null, empty and already-seen texts.
        /// </summary>
        private void PopulateRecursively(Row row, IDictionary<object, object> texts) {
            if (row.IsGroup) {
                foreach (Row child in row.Children) {
                    PopulateRecursively(child, texts);
                }
            }
            else if (texts != null) {
                Cell cell = row[column.Id];
                if (cell != null) {
                    string text = cell.Text;
                    text = text == null ? null : text.Trim();
                    if (!string.IsNullOrEmpty(text) && !texts.ContainsKey(text)) {
                        texts.Add(text, text);
                    }
                }
            }
        }
        public override bool IsDropDownResizable {
            get { return true; }
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
            return UITypeEditorEditStyle.DropDown;
        }
        private class Filter : IFilter {
            private readonly Column column;
            private readonly object value;
            public Filter(Column column, object value) {
                this.column = column;
                this.value = value;
            }
            /// <summary>
            /// Returns true, meaning the row is filtered out, when the trimmed cell text differs
            /// from the chosen text; rows with no column or no cell are kept.
            /// </summary>
            public bool IsFiltered(Row row) {
                if (column != null) {
                    Cell cell = row[column.Id];
                    if (cell != null) {
                        return !object.Equals(cell.Text == null ? null : cell.Text.Trim(), value);
                    }
                }
                return false;
            }
            /// <summary>
            /// The filter is immutable and never raises this event, so handlers are ignored.
            /// </summary>
            public event EventHandler<EventArgs> FilterUpdated {
                add { }
                remove { }
            }
        }
    }
}
