/*
 * Copies tooltip settings from one object into another and gives tooltip settings value equality,
 * so two instances with the same settings compare and hash alike. Equals and GetHashCode read the
 * same seven fields. Balloon style, orientation and tooltip colour are copied by CopySettingsFrom
 * but take no part in either.
 */
using System;
using Cysavan.Net.Ui;

namespace Cysavan.Net.Ui
{
    public partial class Grid
    {
        public sealed partial class GridTooltips : IDisposable
        {
            internal void CopySettingsFrom(GridTooltips t)
            {
                // A null source leaves every current setting untouched and raises no exception.
                if (t != null)
                {
                    // Frame colour is read through the source's property while the other values
                    // are read as fields; balloon style, orientation and tooltip colour go through
                    // this object's own setters.
                    _cellFrameColor = t.CellFrameColor;
                    _cellFrameEnabled = t._cellFrameEnabled;
                    _cellMessageImage = t._cellMessageImage;
                    _cellMessageImageAlignment = t._cellMessageImageAlignment;
                    _cellMessageImageEnabled = t._cellMessageImageEnabled;
                    IsBalloon = t.IsBalloon;
                    Orientation = t.Orientation;
                    TooltipColor = t.TooltipColor;
                    _tooltipDuration = t._tooltipDuration;
                    _tooltipEnabled = t._tooltipEnabled;
                }
            }

			#region Equality

			public override bool Equals(object obj)
			{
				var other = obj as GridTooltips;
				// Any object that is not a GridTooltips, null included, fails the as-cast and is
				// unequal.
				return
					other != null &&
					_cellFrameColor.Equals(other._cellFrameColor) &&
					_cellFrameEnabled.Equals(other._cellFrameEnabled) &&
					object.Equals(_cellMessageImage, other._cellMessageImage) &&
					object.Equals(_cellMessageImageAlignment, other._cellMessageImageAlignment) &&
					_cellMessageImageEnabled.Equals(other._cellMessageImageEnabled) &&
					_tooltipDuration.Equals(other._tooltipDuration) &&
					_tooltipEnabled.Equals(other._tooltipEnabled);
			}

			public override int GetHashCode()
			{
				// Each step multiplies by 397 and XORs in the next field, in the order Equals
				// compares them; overflow wraps in an unchecked context and still gives a usable
				// hash, and a null image adds 0.
				var hashCode = _cellFrameColor.GetHashCode();
				hashCode = (hashCode * 397) ^ _cellFrameEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ (_cellMessageImage != null ? _cellMessageImage.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ _cellMessageImageAlignment.GetHashCode();
				hashCode = (hashCode * 397) ^ _cellMessageImageEnabled.GetHashCode();
				hashCode = (hashCode * 397) ^ _tooltipDuration.GetHashCode();
				hashCode = (hashCode * 397) ^ _tooltipEnabled.GetHashCode();
				return hashCode;
			}
			#endregion
		}
	}
}
