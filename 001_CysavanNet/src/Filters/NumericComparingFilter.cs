/*
 * Provides a drop-down editor where the user picks a comparison operator and types a number, and
 * returns a row filter that compares a column's cell values with that number. EditValue stores the
 * column passed in as the value and hosts a NumericComparingEditor through the editor service.
 * Once the control's handle is destroyed, EditValue returns whatever filter the control holds. The
 * chosen operator and the raw typed text stay on the editor instance, so reopening the drop-down
 * restores them. The nested Filter judges each row and returns true for rows that fail the
 * comparison.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Filters
{
	public class NumericComparingFilter : UITypeEditor
	{
		/// <summary>
		/// None means no operator is chosen, and ApplyFilter refuses to build a filter with it.
		/// </summary>
		enum Condition
		{
			None,
			Greater,
			GreaterOrEqual,
			Less,
			LessOrEqual,
			Equal,
			NotEqual
		}

		private Column column;
		/// <summary>
		/// The text and condition fields persist between openings of the drop-down. Only a
		/// successful ApplyFilter writes them, and the cancel button clears them.
		/// </summary>
		private string text = string.Empty;
		private Condition condition = Condition.None;

		public NumericComparingFilter()
		{
		}

		public override bool IsDropDownResizable
		{
			get 
			{
				return false; 
			}
		}

		/// <summary>
		/// Returns null when no editor service is available. Otherwise the result is read after the
		/// using block has disposed the control, so it depends on OnHandleDestroyed having already
		/// put in the fallback filter.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IFilter result = null;
			if (value is Column)
			{
				this.column = (Column)value;
			}
			IWindowsFormsEditorService service = provider.GetService(typeof (IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			if (service != null)
			{
				NumericComparingEditor control;
				using (control = new NumericComparingEditor(this, service))
				{
					service.DropDownControl(control);
				}

				result = control.Filter;
			}

			return result;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		class NumericComparingEditor : UserControl
		{
			private IFilter filter;
			private IFilter defaultFilter;

			private readonly NumericComparingFilter owner;
			private readonly IWindowsFormsEditorService service;
			private RadioButton rbEqual;
			private RadioButton rbGreater;
			private RadioButton rbGreaterOrEqual;
			private RadioButton rbLess;
			private RadioButton rbLessOrEqual;
			private RadioButton rbNotEqual;
			private Internal.TextBoxEx tbValue;

			public NumericComparingEditor(NumericComparingFilter owner, IWindowsFormsEditorService service)
			{
				this.owner = owner;
				this.service = service;
				// The column's current filter becomes the fallback result when the drop-down
				// closes without an apply or a cancel, for example when the user clicks outside
				// it.
				this.defaultFilter = owner.column != null ? owner.column.impl.Filter : null;
				InitializeComponent();

				this.tbValue.Text = owner.text;

				// Restores the last successfully applied operator; None leaves every button
				// unchecked.
				switch (owner.condition)
				{
						
					case Condition.None:
						this.rbEqual.Checked = false;
						this.rbGreater.Checked = false;
						this.rbGreaterOrEqual.Checked = false;
						this.rbLess.Checked = false;
						this.rbLessOrEqual.Checked = false;
						this.rbNotEqual.Checked = false;
						break;
					case Condition.Equal:
						this.rbEqual.Checked = true;
						break;
					case Condition.Greater:
						this.rbGreater.Checked = true;
						break;
					case Condition.GreaterOrEqual:
						this.rbGreaterOrEqual.Checked = true;
						break;
					case Condition.Less:
						this.rbLess.Checked = true;
						break;
					case Condition.LessOrEqual:
						this.rbLessOrEqual.Checked = true;
						break;
					case Condition.NotEqual:
						this.rbNotEqual.Checked = true;
						break;
				}
			}

			public IFilter Filter
			{
				get { return this.filter; }
			}

			/// <summary>
			/// A null filter at teardown means nothing was applied, so the previous filter is kept.
			/// After the cancel button both fields are null, so the result stays null.
			/// </summary>
			protected override void OnHandleDestroyed(EventArgs e)
			{
				if (this.filter == null)
				{
					this.filter = this.defaultFilter;
				}

				base.OnHandleDestroyed(e);
			}

			private void InitializeComponent() {
				this.rbGreater = new System.Windows.Forms.RadioButton();
				this.rbGreaterOrEqual = new System.Windows.Forms.RadioButton();
				this.rbLess = new System.Windows.Forms.RadioButton();
				this.rbLessOrEqual = new System.Windows.Forms.RadioButton();
				this.rbEqual = new System.Windows.Forms.RadioButton();
				this.rbNotEqual = new System.Windows.Forms.RadioButton();
				this.tbValue = new Cysavan.Net.Internal.TextBoxEx();
				System.Windows.Forms.Button btnCancel = new System.Windows.Forms.Button();
				System.Windows.Forms.Button btnCheck = new System.Windows.Forms.Button();
				this.SuspendLayout();
				// 
				// rbGreater
				// 
				this.rbGreater.AutoSize = true;
				this.rbGreater.Location = new System.Drawing.Point(3, 1);
				this.rbGreater.Name = "rbGreater";
				this.rbGreater.Size = new System.Drawing.Size(31, 17);
				this.rbGreater.TabIndex = 0;
				this.rbGreater.TabStop = true;
				this.rbGreater.Text = ">";
				this.rbGreater.UseVisualStyleBackColor = true;
				this.rbGreater.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// rbGreaterOrEqual
				// 
				this.rbGreaterOrEqual.AutoSize = true;
				this.rbGreaterOrEqual.Location = new System.Drawing.Point(3, 16);
				this.rbGreaterOrEqual.Name = "rbGreaterOrEqual";
				this.rbGreaterOrEqual.Size = new System.Drawing.Size(37, 17);
				this.rbGreaterOrEqual.TabIndex = 1;
				this.rbGreaterOrEqual.TabStop = true;
				this.rbGreaterOrEqual.Text = ">=";
				this.rbGreaterOrEqual.UseVisualStyleBackColor = true;
				this.rbGreaterOrEqual.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// rbLess
				// 
				this.rbLess.AutoSize = true;
				this.rbLess.Location = new System.Drawing.Point(3, 31);
				this.rbLess.Name = "rbLess";
				this.rbLess.Size = new System.Drawing.Size(31, 17);
				this.rbLess.TabIndex = 2;
				this.rbLess.TabStop = true;
				this.rbLess.Text = "<";
				this.rbLess.UseVisualStyleBackColor = true;
				this.rbLess.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// rbLessOrEqual
				// 
				this.rbLessOrEqual.AutoSize = true;
				this.rbLessOrEqual.Location = new System.Drawing.Point(3, 46);
				this.rbLessOrEqual.Name = "rbLessOrEqual";
				this.rbLessOrEqual.Size = new System.Drawing.Size(37, 17);
				this.rbLessOrEqual.TabIndex = 3;
				this.rbLessOrEqual.TabStop = true;
				this.rbLessOrEqual.Text = "<=";
				this.rbLessOrEqual.UseVisualStyleBackColor = true;
				this.rbLessOrEqual.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// rbEqual
				// 
				this.rbEqual.AutoSize = true;
				this.rbEqual.Location = new System.Drawing.Point(3, 61);
				this.rbEqual.Name = "rbEqual";
				this.rbEqual.Size = new System.Drawing.Size(37, 17);
				this.rbEqual.TabIndex = 4;
				this.rbEqual.TabStop = true;
				this.rbEqual.Text = "=";
				this.rbEqual.UseVisualStyleBackColor = true;
				this.rbEqual.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// rbNotEqual
				// 
				this.rbNotEqual.AutoSize = true;
				this.rbNotEqual.Location = new System.Drawing.Point(3, 76);
				this.rbNotEqual.Name = "rbNotEqual";
				this.rbNotEqual.Size = new System.Drawing.Size(34, 17);
				this.rbNotEqual.TabIndex = 5;
				this.rbNotEqual.TabStop = true;
				this.rbNotEqual.Text = "<>";
				this.rbNotEqual.UseVisualStyleBackColor = true;
				this.rbNotEqual.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// tbValue
				// 
				this.tbValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
				this.tbValue.Location = new System.Drawing.Point(46, 45);
				this.tbValue.Name = "tbValue";
				this.tbValue.Size = new System.Drawing.Size(114, 20);
				this.tbValue.TabIndex = 6;
				this.tbValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// btnCancel
				// 
				btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				btnCancel.BackgroundImage = Resources.icon_delete;
				btnCancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
				btnCancel.Location = new System.Drawing.Point(138, 3);
				btnCancel.Name = "btnCancel";
				btnCancel.Size = new System.Drawing.Size(23, 23);
				btnCancel.TabIndex = 7;
				btnCancel.UseVisualStyleBackColor = true;
				btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
				btnCancel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// btnCheck
				// 
				btnCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
				btnCheck.BackgroundImage = Resources.document_ok;
				btnCheck.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
				btnCheck.Location = new System.Drawing.Point(112, 3);
				btnCheck.Name = "btnCheck";
				btnCheck.Size = new System.Drawing.Size(23, 23);
				btnCheck.TabIndex = 8;
				btnCheck.UseVisualStyleBackColor = true;
				btnCheck.Click += new System.EventHandler(this.btnOk_Click);
				btnCheck.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
				// 
				// NumericComparingFilter
				// 
				this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
				this.Controls.Add(btnCheck);
				this.Controls.Add(btnCancel);
				this.Controls.Add(this.tbValue);
				this.Controls.Add(this.rbNotEqual);
				this.Controls.Add(this.rbEqual);
				this.Controls.Add(this.rbLessOrEqual);
				this.Controls.Add(this.rbLess);
				this.Controls.Add(this.rbGreaterOrEqual);
				this.Controls.Add(this.rbGreater);
				this.Name = "NumericComparingFilter";
				this.Size = new System.Drawing.Size(164, 95);
				this.ResumeLayout(false);
				this.PerformLayout();
			}

			private void OnKeyDown(object sender, KeyEventArgs e)
			{
				switch (e.KeyCode)
				{
					case Keys.Escape:
						// Escape keeps the column's previous filter instead of clearing it.
						this.filter = this.defaultFilter;
						this.service.CloseDropDown();
						break;

					case Keys.Return:
						// Return closes the drop-down only when the input is valid; otherwise it
						// stays open with the faulty parts marked.
						this.ApplyFilter();
						break;
				}
			}

			private void btnOk_Click(object sender, EventArgs e)
			{
				ApplyFilter();
			}
			/// <summary>
			/// Builds the filter from the checked operator and the parsed number, or marks the
			/// invalid inputs in red and leaves the drop-down open.
			/// </summary>
			private void ApplyFilter()
			{
				Condition cond = Condition.None;
				if (this.rbEqual.Checked)
				{
					cond = Condition.Equal;
				}
				else if (this.rbNotEqual.Checked)
				{
					cond = Condition.NotEqual;
				}
				else if (this.rbGreater.Checked)
				{
					cond = Condition.Greater;
				}
				else if (this.rbGreaterOrEqual.Checked)
				{
					cond = Condition.GreaterOrEqual;
				}
				else if (this.rbLess.Checked)
				{
					cond = Condition.Less;
				}
				else if (this.rbLessOrEqual.Checked)
				{
					cond = Condition.LessOrEqual;
				}

				string strValue = this.tbValue.Text.Trim();
				// Normalises the text to invariant form. Under a culture that uses '.' for
				// grouping and ',' for decimals, "1.234,5" becomes "1234,5", then "1234.5", which
				// parses to 1234.5.
				strValue = strValue.Replace(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator, string.Empty);
				strValue = strValue.Replace(Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);

				decimal? value = null;
				decimal parsedValue;
				if (decimal.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedValue))
				{
					value = parsedValue;
				}

				// Both an operator and a number are required. The untrimmed text is stored so that
				// it reappears exactly as typed.
				if (value != null && !Equals(Condition.None, cond))
				{
					this.owner.text = this.tbValue.Text;
					this.owner.condition = cond;
					// Without a column the result is null even when the input is valid.
					this.filter = owner.column != null ? new Filter(this.owner.column, cond, value.Value) : null;
					this.service.CloseDropDown();
				}
				else
				{
					// The operator buttons turn red only when none is checked, and the text box
					// turns red only when parsing failed. A valid part is reset to its normal
					// colour.
					this.rbEqual.ForeColor = Equals(Condition.None, cond) ? Color.Red : SystemColors.WindowText;
					this.rbNotEqual.ForeColor = Equals(Condition.None, cond) ? Color.Red : SystemColors.WindowText;
					this.rbGreater.ForeColor = Equals(Condition.None, cond) ? Color.Red : SystemColors.WindowText;
					this.rbGreaterOrEqual.ForeColor = Equals(Condition.None, cond) ? Color.Red : SystemColors.WindowText;
					this.rbLess.ForeColor = Equals(Condition.None, cond) ? Color.Red : SystemColors.WindowText;
					this.rbLessOrEqual.ForeColor = Equals(Condition.None, cond) ? Color.Red : SystemColors.WindowText;
					this.tbValue.BackColor = value == null ? Color.Red : SystemColors.Window;
				}
			}
			/// <summary>
			/// Clears the remembered state and both filters, so EditValue returns null.
			/// </summary>
			private void btnCancel_Click(object sender, EventArgs e)
			{
				owner.text = string.Empty;
				owner.condition = Condition.None;
				this.filter = null;
				this.defaultFilter = null;
				this.service.CloseDropDown();
			}
		}

		/// <summary>
		/// Holds a fixed comparison; IsFiltered returns true for rows to exclude, which is the
		/// inverse of the chosen condition.
		/// </summary>
		class Filter : IFilter
		{
			private readonly Column column;
			private readonly Condition condition;
			private readonly decimal filterValue;

			public Filter(Column column, Condition condition, decimal value)
			{
				this.column = column;
				this.filterValue = value;
				this.condition = condition;
			}

			/// <summary>
			/// With Greater and 10, a cell value of 10 gives true (excluded) and 11 gives false.
			/// Cells with no numeric value are excluded under every condition, while a null column
			/// excludes nothing.
			/// </summary>
			public bool IsFiltered(Row row)
			{
				if (column != null)
				{
					Cell cell = row[column.Id];
					object rawValue = cell != null ? cell.Value : null;
					decimal? value = null;
					// Decimals are used directly, and other primitive types such as int or double
					// go through Convert.ChangeType. Strings are not primitive, so a cell holding
					// "5" as text counts as non-numeric.
					if (rawValue is decimal)
					{
						value = (decimal)rawValue;
					}
					else if (rawValue != null && rawValue.GetType().IsPrimitive)
					{
						object converted = Convert.ChangeType(rawValue, typeof (decimal));
						if (converted != null)
						{
							value = (decimal)converted;
						}
					}
					if (value != null)
					{
						switch (condition)
						{
							case Condition.None:
								return false;
							case Condition.Equal:
								return value.Value != this.filterValue;
							case Condition.NotEqual:
								return value.Value == this.filterValue;
							case Condition.Greater:
								return value.Value <= this.filterValue;
							case Condition.GreaterOrEqual:
								return value.Value < this.filterValue;
							case Condition.Less:
								return value.Value >= this.filterValue;
							case Condition.LessOrEqual:
								return value.Value > this.filterValue;
						}
					}
					return true;
				}

				return false;
			}

			/// <summary>
			/// Handlers are neither stored nor raised, so subscribers never hear from this filter.
			/// </summary>
			public event EventHandler<EventArgs> FilterUpdated
			{
				add
				{
				}
				remove
				{
				}
			}
		}
	}
}
