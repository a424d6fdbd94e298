/*
 * Acts both as a drop-down editor and as the row filter it produces. A borderless text box appears
 * under the column, and each keystroke updates the stored text and raises FilterUpdated so results
 * refresh live. EditValue returns this instance while the trimmed, lower-cased text is non-empty,
 * otherwise null. Matching is a case-insensitive substring test on each cell's displayed text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Filters
{
	public class StringFilter : UITypeEditor, IFilter
	{
		private Column column;
		private string lowerText = string.Empty;
		private string text = string.Empty;
		/// <summary>
		/// Holds the last drop-down size and reuses only its height, since the width always follows
		/// the column.
		/// </summary>
		private Size? size;

		public StringFilter()
		{
		}

		/// <summary>
		/// Rows with empty cell text are kept. Search text of only spaces lowers to an empty
		/// string, which every value contains, so nothing is excluded.
		/// </summary>
		public bool IsFiltered(Row row)
		{
			if (this.column != null)
			{
				Cell cell = row[this.column.Id];
				string value = cell != null ? cell.Text : null;
				return !string.IsNullOrEmpty(this.text) && !string.IsNullOrEmpty(value) && !value.ToLower().Contains(this.lowerText);
			}
			
			return false;
		}

		public event EventHandler<EventArgs> FilterUpdated;

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (value is Column)
			{
				this.column = (Column)value;
			}
			IWindowsFormsEditorService service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			if (service != null)
			{
				using (TextBox control = new CustomTextBox())
				{
					// The text from before this opening, which Escape restores.
					string prevValue = this.text;
					control.Text = text;
					control.TextChanged += (sender, e) =>
					{
						text = control.Text;
						this.lowerText = text.Trim().ToLower();
						OnFilterChanged();
					};
					control.KeyDown += (sender, e) =>
					{
						switch (e.KeyCode)
						{
							case Keys.Escape:
								service.CloseDropDown();
								// Escape undoes the live edits and notifies listeners again so
								// they refilter with the earlier text.
								this.text = prevValue;
								this.lowerText = text.Trim().ToLower();
								OnFilterChanged();
								break;
							case Keys.Return:
								service.CloseDropDown();
								break;
						}
					};
					control.Width = this.column != null ? this.column.Width : control.Width;
					if (size != null)
					{
						control.Size = new Size(control.Width, size.Value.Height);
					}

					service.DropDownControl(control);
					// Recorded after the drop-down closes, so a height the user resized to carries
					// over to the next opening.
					this.size = control.Size;
				}
			}

			return !string.IsNullOrEmpty(this.lowerText) ? this : null;
		}

		private void OnFilterChanged()
		{
			if (this.FilterUpdated != null)
			{
				this.FilterUpdated.Invoke(this, EventArgs.Empty);
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		class CustomTextBox : TextBox
		{
			public CustomTextBox()
			{ }

			protected override CreateParams CreateParams
			{
				get
				{
					CreateParams result = base.CreateParams;
					result.Style &= ~0x800000; //- Border
					result.ExStyle = 0; //- ExStyle
					return result;
				}
			}
		}
	}
}
