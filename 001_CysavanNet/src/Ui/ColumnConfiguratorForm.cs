/*
 * Builds a modal dialog that lists a header's configurable columns as check boxes, each
 * pre-checked with the column's current visibility. The static entry point shows the dialog over
 * the grid's form. When the dialog closes with OK, it writes each box's state back to its column.
 * The column list and the check box items are filled in the same loop and in the same order, so
 * index i in one always matches index i in the other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// The table settings dialog of the header menu: one check box per configurable column of a header,
    /// which shows or hides the column when the dialog is closed with OK.
    /// </summary>
    public sealed class ColumnConfiguratorForm : Form
    {
        private readonly List<Column> columns = new List<Column>();
        private readonly CheckedListBox list = new CheckedListBox();

        private ColumnConfiguratorForm(Header header)
        {
            Text = "Настройки таблицы";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(240, 280);

            // Only columns with Configurable set get a box; the others never enter either list, so
            // the dialog never changes their visibility.
            foreach (Column column in header.Columns)
            {
                if (column.Configurable)
                {
                    columns.Add(column);
                    list.Items.Add(column.Name, column.Visible);
                }
            }
            list.CheckOnClick = true;
            list.IntegralHeight = false;
            list.Dock = DockStyle.Fill;

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            // The buttons are placed from the panel's width before docking resizes it; their Right
            // anchor then keeps the same gap to the right edge once the panel takes the form's
            // width.
            cancel.Location = new Point(buttons.Width - cancel.Width - 6, 6);
            ok.Location = new Point(cancel.Left - ok.Width - 6, 6);
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            // Adding the list before the panel lets the bottom-docked panel be laid out first, so
            // the filling list takes only the space left above it.
            Controls.Add(list);
            Controls.Add(buttons);
            // These make Enter and Esc close the dialog with the buttons' DialogResult values.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Shows the dialog for the header's configurable columns; OK applies the checked visibility.
        /// </summary>
        public static void ShowConfugurator(Header header)
        {
            // With no header there is nothing to configure, so no dialog is shown.
            if (header == null)
                return;
            using (ColumnConfiguratorForm form = new ColumnConfiguratorForm(header))
            {
                // The grid's form becomes the owner, so CenterParent centres the dialog over it.
                Form owner = header.Grid != null ? header.Grid.FindForm() : null;
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    // Position i in columns matches item i in the list. Cancel or any other close
                    // leaves every column unchanged.
                    for (int i = 0; i < form.columns.Count; i++)
                    {
                        form.columns[i].Visible = form.list.GetItemChecked(i);
                    }
                }
            }
        }
    }
}
