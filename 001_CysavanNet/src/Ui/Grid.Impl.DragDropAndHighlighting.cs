/*
 * Implements the grid's drag-and-drop feedback, timed cell highlighting and the top-level paint
 * pass. During a drag, GetEffect, GetDropPosition and PostDropEffect decide what a drop would do
 * and where it would land, and UpdateDropPositionIndicator shows a floating ImageIndicator built
 * from generated bitmaps. A separate timer tick expands rows under a resting cursor and scrolls
 * when the cursor rests just above or below the target grid. Highlights live in
 * highlightContainer, keyed by cell key with an end time, and on-screen cells are copied into
 * highlightVisibleCells. Two timers repaint the visible cells and purge expired entries.
 * PaintBounds paints the header, visible rows, hierarchy lines and full-height column lines, or a
 * text-only screen, depending on the license manager's key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using Cysavan.Net.Internal;
using Cysavan.Net.Internal.Licensing;
using LicenseManager = Cysavan.Net.Internal.Licensing.LicenseManager;

namespace Cysavan.Net.Ui
{
    partial class Grid
    {

        internal sealed partial class Impl : IDisposable
        {

            /// <summary>
            /// Picks Move by default, Copy when bit 8 (Ctrl in the Windows Forms drag key state) is
            /// set, and Link when bit 32 (Alt) is set without Ctrl. The choice is then masked by
            /// the source's allowed effects and by the grid's AllowedDropEffects, so a disallowed
            /// choice becomes None instead of falling back to another effect. Example: Ctrl held
            /// with allowedEffects = Move gives Copy &amp; Move = None.
            /// </summary>
            public DragDropEffects GetEffect(DragDropEffects allowedEffects, Int32 keyState)
            {
                DragDropEffects effect = DragDropEffects.Move;
                if ((keyState & 8) != 0)
                {
                    effect = DragDropEffects.Copy;
                }
                else if ((keyState & 32) != 0)
                {
                    effect = DragDropEffects.Link;
                }
                effect &= allowedEffects;
                effect &= this.grid.DragAndDrop.AllowedDropEffects;
                // A drag with nothing recorded in DragContent cannot drop, whatever the keys and
                // masks allow.
                if (DragContent == null)
                {
                    effect = DragDropEffects.None;
                }
                return effect;
            }

            /// <summary>
            /// Maps the hit area and the grid's DropMode to where dropped rows would land. Over
            /// cell-like areas the drop goes before the target row, except in AsChild mode or in
            /// FlatAndAsChild mode with bit 4 (Shift) held. Over the indent and expander it goes in
            /// as a child in both child-capable modes. Over the row selector and separator it goes
            /// before the row unless the mode is AsChild.
            /// </summary>
            public DropRowPosition GetDropPosition(HitTestInfo hitInfo, Int32 keyState)
            {
                // End is the result for any hit area not listed below, such as empty space under
                // the rows, and for any DropMode value the inner switches do not handle.
                DropRowPosition position = DropRowPosition.End;
                switch (hitInfo)
                {
                case HitTestInfo.Cell:
                case HitTestInfo.RowEmptyRight:
                case HitTestInfo.CellVerticalSeparator:
                case HitTestInfo.CellHorizontalSeparator:
                    switch (this.grid.DragAndDrop.DropMode)
                    {
                    case GridDropMode.Flat:
                        position = DropRowPosition.BeforeTargetRow;
                        break;
                    case GridDropMode.FlatAndAsChild:
                        position = DropRowPosition.BeforeTargetRow;
                        // Shift turns a flat drop into a child drop only in this mode.
                        if ((keyState & 4) != 0)
                        {
                            position = DropRowPosition.AsChildToEnd;
                        }
                        break;
                    case GridDropMode.AsChild:
                        position = DropRowPosition.AsChildToEnd;
                        break;
                    }
                    break;
                // Over the indent or expander, FlatAndAsChild gives a child drop without any
                // modifier key.
                case HitTestInfo.RowHierarchicalIndent:
                case HitTestInfo.ExpansionButton:
                    switch (this.grid.DragAndDrop.DropMode)
                    {
                    case GridDropMode.Flat:
                        position = DropRowPosition.BeforeTargetRow;
                        break;
                    case GridDropMode.FlatAndAsChild:
                        position = DropRowPosition.AsChildToEnd;
                        break;
                    case GridDropMode.AsChild:
                        position = DropRowPosition.AsChildToEnd;
                        break;
                    }
                    break;
                case HitTestInfo.RowSelector:
                case HitTestInfo.RowSeparator:
                    switch (this.grid.DragAndDrop.DropMode)
                    {
                    case GridDropMode.Flat:
                    case GridDropMode.FlatAndAsChild:
                        position = DropRowPosition.BeforeTargetRow;
                        break;
                    case GridDropMode.AsChild:
                        position = DropRowPosition.AsChildToEnd;
                        break;
                    }
                    break;
                }
                return position;
            }

            /// <summary>
            /// Returns true only for the listed row areas and the empty area below the rows; every
            /// other hit area gives false, and UpdateDropPositionIndicator then hides the
            /// indicator.
            /// </summary>
            public Boolean CanPreDrop(HitTestInfo hitInfo)
            {
                Boolean canDrop = false;
                switch (hitInfo)
                {
                case HitTestInfo.Cell:
                case HitTestInfo.RowSelector:
                case HitTestInfo.RowSeparator:
                case HitTestInfo.RowHierarchicalIndent:
                case HitTestInfo.RowEmptyRight:
                case HitTestInfo.ExpansionButton:
                case HitTestInfo.EmptyBottom:
                case HitTestInfo.CellVerticalSeparator:
                case HitTestInfo.CellHorizontalSeparator:
                    canDrop = true;
                    break;
                }
                return canDrop;
            }

            /// <summary>
            /// Cancels Move or Copy drops that would place a row under itself: if the target's node
            /// has any dragged Row's node as an indirect parent, the result is None and the scan
            /// stops at that first match. Link-only effects, items that are not Rows, null content
            /// and a null target all return the incoming effect unchanged.
            /// </summary>
            public DragDropEffects PostDropEffect(Row target, DropRowPosition position, IEnumerable content, DragDropEffects effect)
            {
                DragDropEffects allowedEffect = effect;

                if ((effect & (DragDropEffects.Move | DragDropEffects.Copy)) != DragDropEffects.None)
                {

                    if (content != null && target != null)
                    {
                        foreach (Object item in content)
                        {
                            Row row = item as Row;
                            if (row != null)
                            {
                                if (target.node.HasIndirectParent(row.node))
                                {
                                    allowedEffect = DragDropEffects.None;
                                    break;
                                }
                            }
                        }
                    }
                }

                return allowedEffect;
            }

            /// <summary>
            /// Shows, moves or hides the shared FlatIndicator for the current drag position. The
            /// indicator is created on first use and then reused. Each call rebuilds its bitmap,
            /// because the width and colors come from the grid and the target row at that moment.
            /// Locations are converted with PointToScreen because the indicator is placed in screen
            /// coordinates. When the area cannot take a drop or the effect is None, an existing
            /// indicator is hidden and no new one is created.
            /// </summary>
            public void UpdateDropPositionIndicator(Point pt, DragDropEffects effect, HitTestInfo hitInfo, Row targetRow, DropRowPosition position)
            {
                if (this.CanPreDrop(hitInfo) && effect != DragDropEffects.None)
                {
                    if (FlatIndicator == null)
                    {
                        FlatIndicator = new ImageIndicator(this.grid);
                    }
                    switch (position)
                    {
                    case DropRowPosition.Begin:
                    {
                        // Begin marks the top edge of the scrollable area. Subtracting half the
                        // indicator's height centers it on that edge, which is 1 pixel for the
                        // 2-pixel flat image.
                        Rectangle rect = this.grid.impl.ScrollableContext.Bounds;
                        Point indicatorLocation = rect.Location;
                        FlatIndicator.SetNewImage(CreateFlatIndicatorImage(this.grid.BackColor));
                        FlatIndicator.Location = this.grid.PointToScreen(new Point(0, indicatorLocation.Y - (FlatIndicator.Height / 2)));
                        FlatIndicator.Visible = true;
                        break;
                    }
                    case DropRowPosition.End:
                    {
                        Rectangle rect = this.grid.impl.ScrollableContext.Bounds;
                        Point indicatorLocation = rect.Location;
                        // End marks the bottom of the last visible row, or the top of the
                        // scrollable area when no row is visible.
                        Row lastRow = this.grid.Rows.BottomVisibleRow;
                        if (lastRow != null)
                        {
                            indicatorLocation = new Point(0, lastRow.Bounds.Bottom);
                        }
                        FlatIndicator.SetNewImage(CreateFlatIndicatorImage(this.grid.BackColor));
                        FlatIndicator.Location = this.grid.PointToScreen(new Point(0, indicatorLocation.Y - (FlatIndicator.Height / 2)));
                        FlatIndicator.Visible = true;
                        break;
                    }
                    case DropRowPosition.BeforeTargetRow:
                    case DropRowPosition.AfterTargetRow:
                        if (targetRow != null)
                        {
                            // The line sits at the target's top for Before and at its bottom for
                            // After. Its gradient fades into the row's back color rather than the
                            // grid's.
                            Point indicatorLocation = new Point(0, (position == DropRowPosition.BeforeTargetRow) ? targetRow.Bounds.Top : targetRow.Bounds.Bottom);
                            FlatIndicator.SetNewImage(CreateFlatIndicatorImage(targetRow.Appearance.BackColor));
                            FlatIndicator.Location = this.grid.PointToScreen(new Point(0, indicatorLocation.Y - (FlatIndicator.Height / 2)));
                            FlatIndicator.Visible = true;
                        }
                        else
                        {
                            FlatIndicator.Visible = false;
                        }
                        break;
                    case DropRowPosition.AsChildToBegin:
                    case DropRowPosition.AsChildToEnd:
                        if (targetRow != null)
                        {
                            FlatIndicator.SetNewImage(CreateChildIndicatorImage(targetRow));
                            // The image starts one hierarchy button width left of the row, clamped
                            // at X 0. Example: a row at X 30 with a button width of 16 puts the
                            // image at X 14.
                            Point indicatorLocation = targetRow.Bounds.Location;
                            indicatorLocation.X = Math.Max(0, targetRow.Bounds.X - this.grid.Hierarchy.ButtonWidth);
                            FlatIndicator.Location = this.grid.PointToScreen(indicatorLocation);
                            FlatIndicator.Visible = true;
                        }
                        else
                        {
                            FlatIndicator.Visible = false;
                        }
                        break;
                    }
                    // Returning here keeps the hide step below for positions that cannot take a
                    // drop.
                    return;
                }
                if (FlatIndicator != null)
                {
                    FlatIndicator.Visible = false;
                }
            }

            /// <summary>
            /// Builds a 2-pixel-high bitmap as wide as the client area, filled with a horizontal
            /// gradient from opaque red on the left to endColor on the right. With angle 0 the
            /// color varies only with X, so the 40-pixel brush height just gives the brush a
            /// nonzero size and only its top 2 rows are used.
            /// </summary>
            private Bitmap CreateFlatIndicatorImage(Color endColor)
            {
                Rectangle rect = new Rectangle(0, 0, this.grid.ClientRectangle.Width, 2);
                Rectangle gradRect = new Rectangle(0, 0, this.grid.ClientRectangle.Width, 40);
                Bitmap indicatorImage = new Bitmap(rect.Width, rect.Height);
                using (Graphics imageGraphics = Graphics.FromImage(indicatorImage))
                {
                    using (LinearGradientBrush gradient = new LinearGradientBrush(gradRect, Color.FromArgb(255, Color.Red), Color.FromArgb(255, endColor), 0.0F))
                    {
                        imageGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                        imageGraphics.FillRectangle(gradient, rect);
                    }
                }
                return indicatorImage;
            }

            /// <summary>
            /// Draws the child-drop marker: a 9x9 plus box centered within the hierarchy button
            /// width and vertically within the row. A short vertical line runs down from the box,
            /// and a 2-pixel horizontal line runs along the row's bottom edge. Both lines use the
            /// red-to-row-color gradient. The bitmap is one and a half row heights tall. Example:
            /// button width 16 and row height 20 put the box at (3, 5) in a 30-pixel-high image.
            /// </summary>
            private Bitmap CreateChildIndicatorImage(Row targetRow)
            {
                Int32 buttonX = 0;
                buttonX += Math.Max(0, this.grid.Hierarchy.ButtonWidth - 9) / 2;
                Int32 buttonY = (targetRow.Height - 9) / 2;
                Rectangle hierarchicalRect = new Rectangle(buttonX, buttonY, 9, 9);
                // The horizontal line starts at the box's center X. Its width adds half a button
                // width, so once UpdateDropPositionIndicator places the image one button width
                // left of the row, the line ends at the client area's right edge.
                Rectangle horizontalLine = new Rectangle(hierarchicalRect.X + (hierarchicalRect.Width / 2), targetRow.Height - 1, this.grid.ClientRectangle.Width - targetRow.Bounds.Left + (this.grid.Hierarchy.ButtonWidth / 2), 2);
                Rectangle verticalLine = new Rectangle(hierarchicalRect.X + (hierarchicalRect.Width / 2), hierarchicalRect.Bottom, 2, (targetRow.Height - 9) / 2);
                Color hLightEndColor = Color.FromArgb(255, 237, 194);
                Color hLightModelColor = Color.FromArgb(230, 190, 136);

                Bitmap indicatorImage = new Bitmap(this.grid.ClientRectangle.Width, targetRow.Height + (targetRow.Height / 2));

                using (Pen penHierarchical1 = new Pen(Color.FromArgb(166, 91, 9)))
                {
                    using (Pen penHierarchical2 = new Pen(Color.FromArgb(180, Color.FromArgb(196, 15, 15))))
                    {
                        using (Brush brushHierarchical = new LinearGradientBrush(hierarchicalRect, Color.White, hLightModelColor, LinearGradientMode.ForwardDiagonal))
                        {
                            using (Graphics imageGraphics = Graphics.FromImage(indicatorImage))
                            {
                                using (LinearGradientBrush gradient = new LinearGradientBrush(new Rectangle(0, 0, this.grid.ClientRectangle.Width, indicatorImage.Height), Color.FromArgb(255, Color.Red), Color.FromArgb(255, targetRow.Appearance.BackColor), 0.0F))
                                {
                                    Rectangle fillHierarchicalRect = hierarchicalRect;
                                    // The fill is inset by one pixel so the border drawn next
                                    // stays visible around it.
                                    fillHierarchicalRect.Inflate(-1, -1);
                                    imageGraphics.FillRectangle(brushHierarchical, fillHierarchicalRect);
                                    ControlPaint.DrawBorder(imageGraphics, hierarchicalRect, hLightModelColor, ButtonBorderStyle.Solid);
                                    // These two strokes cross at offset 4 from the box corner and
                                    // form the plus sign.
                                    imageGraphics.DrawLine(penHierarchical1, new Point(hierarchicalRect.X + 2, hierarchicalRect.Y + 4), new Point(hierarchicalRect.X + 6, hierarchicalRect.Y + 4));
                                    imageGraphics.DrawLine(penHierarchical1, new Point(hierarchicalRect.X + 4, hierarchicalRect.Y + 2), new Point(hierarchicalRect.X + 4, hierarchicalRect.Y + 6));
                                    imageGraphics.FillRectangle(gradient, horizontalLine);
                                    imageGraphics.FillRectangle(gradient, verticalLine);
                                    imageGraphics.DrawLine(penHierarchical2, new Point(hierarchicalRect.X + 8, hierarchicalRect.Y + 9), new Point(hierarchicalRect.X + columnFilterIconWidth, hierarchicalRect.Y + 9));
                                    imageGraphics.DrawLine(penHierarchical2, new Point(hierarchicalRect.X + 10, hierarchicalRect.Y + 7), new Point(hierarchicalRect.X + 10, hierarchicalRect.Y + 11));
                                }
                            }
                        }
                    }
                }

                return indicatorImage;
            }

            /// <summary>
            /// Disposes and clears the indicator so that the next UpdateDropPositionIndicator
            /// creates a new one. Calling it again does nothing.
            /// </summary>
            public void DisposePositionIndicator()
            {
                if (FlatIndicator != null)
                {
                    FlatIndicator.Dispose();
                    FlatIndicator = null;
                }
            }

            /// <summary>
            /// Acts only when the cursor has stayed at the same screen point across ticks. The
            /// first steady tick records a start time, and later ticks measure the rest from it.
            /// Over LastTargetGrid's client area, a rest longer than ExpandMinInterval expands the
            /// row under a cell, right-empty area or expander. Horizontally within the grid but
            /// above or below it by less than ScrollDistance, a rest longer than ScrollMinInterval
            /// scrolls by a step that grows by 1 per scroll, up to 40. Farther out, the target grid
            /// is released. Any cursor movement resets both the step and the timing.
            /// </summary>
            internal void OnExpandAndScrollTimerTick(Object sender, EventArgs e)
            {
                Point cursorPosition = Cursor.Position;

                // Point is a value type, so Object.Equals compares the coordinates.
                if (Object.Equals(cursorPosition, this._lastExpandAndScrollTimerPosition))
                {
                    if (this._lastExpandAndScrollTime.HasValue)
                    {
                        TimeSpan elapsed = DateTime.UtcNow - this._lastExpandAndScrollTime.Value;
                        Int32 elapsedMs = (Int32)elapsed.TotalMilliseconds;

                        if (Impl.LastTargetGrid != null && !Impl.LastTargetGrid.IsDisposed)
                        {
                            System.Drawing.Point gridPoint = Impl.LastTargetGrid.PointToClient(cursorPosition);
                            if (Impl.LastTargetGrid.ClientRectangle.Contains(gridPoint))
                            {
                                if (elapsedMs > Impl.ExpandMinInterval)
                                {
                                    HitTestInfo hti = Impl.LastTargetGrid.HitTest(gridPoint);
                                    switch (hti)
                                    {
                                    case HitTestInfo.Cell:
                                    case HitTestInfo.RowEmptyRight:
                                    case HitTestInfo.ExpansionButton:
                                        Row dropRow = Impl.LastTargetGrid.HitTests.RowTest(gridPoint);
                                        if (dropRow != null)
                                        {
                                            dropRow.Expanded = true;
                                        }
                                        break;
                                    }
                                    // Clearing the start time makes the next steady tick begin a
                                    // new wait, so a resting cursor expands at most once per
                                    // ExpandMinInterval.
                                    this._lastExpandAndScrollTime = null;
                                }
                            }
                            else
                            {

                                // Only points horizontally within the grid count. A cursor off to
                                // the side never scrolls and never releases the target grid.
                                if (gridPoint.X >= Impl.LastTargetGrid.ClientRectangle.Left && gridPoint.X <= Impl.LastTargetGrid.ClientRectangle.Right)
                                {
                                    if (elapsedMs > Impl.ScrollMinInterval)
                                    {

                                        if (gridPoint.Y < Impl.LastTargetGrid.ClientRectangle.Top && gridPoint.Y > (Impl.LastTargetGrid.ClientRectangle.Top - Impl.ScrollDistance))
                                        {
                                            Int32 scrollValue = Impl.LastTargetGrid.ScrollManager.VerticalPosition;
                                            // Example: position 100 with step 3 scrolls to 97, and
                                            // the next step is 4. The result never goes below 0.
                                            scrollValue -= _scrollCoefficient;
                                            scrollValue = Math.Max(0, scrollValue);
                                            Impl.LastTargetGrid.ScrollManager.VerticalPosition = scrollValue;
                                            this._scrollCoefficient = Math.Min(40, this._scrollCoefficient + 1);
                                        }
                                        else if (gridPoint.Y > Impl.LastTargetGrid.ClientRectangle.Bottom && gridPoint.Y < (Impl.LastTargetGrid.ClientRectangle.Bottom + Impl.ScrollDistance))
                                        {
                                            Int32 scrollValue = Impl.LastTargetGrid.ScrollManager.VerticalPosition;
                                            scrollValue += _scrollCoefficient;
                                            // Clamped at VerticalMaxRange so scrolling down stops
                                            // at the end of the range.
                                            scrollValue = Math.Min(Impl.LastTargetGrid.ScrollManager.VerticalMaxRange, scrollValue);
                                            Impl.LastTargetGrid.ScrollManager.VerticalPosition = scrollValue;
                                            this._scrollCoefficient = Math.Min(40, this._scrollCoefficient + 1);
                                        }
                                        else if (gridPoint.Y <= (Impl.LastTargetGrid.ClientRectangle.Top - Impl.ScrollDistance) || gridPoint.Y >= (Impl.LastTargetGrid.ClientRectangle.Bottom + Impl.ScrollDistance))
                                        {
                                            // Once the cursor rests ScrollDistance or more beyond
                                            // the top or bottom edge, the grid stops being the
                                            // target, and later ticks do nothing until
                                            // LastTargetGrid is set again.
                                            LastTargetGrid = null;
                                        }

                                        // Restarting the wait after each check paces scrolling by
                                        // ScrollMinInterval.
                                        this._lastExpandAndScrollTime = null;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        this._lastExpandAndScrollTime = DateTime.UtcNow;
                    }
                }
                else
                {
                    // A moved cursor restarts scroll acceleration from a step of 1.
                    _scrollCoefficient = 1;
                    this._lastExpandAndScrollTime = null;
                }
                // Stored for comparison on the next tick.
                this._lastExpandAndScrollTimerPosition = cursorPosition;
            }

            /// <summary>
            /// Returns the color stored for the key, or Color.Empty when the key has no entry.
            /// Expiry is not checked here.
            /// </summary>
            internal Color GetHighlightColor(Int64 key)
            {
                Color color = Color.Empty;
                HighlightInfo hli;
                if (this.highlightContainer.TryGetValue(key, out hli))
                {
                    color = hli.Color;
                }
                return color;
            }

            /// <summary>
            /// Starts, restarts or ends a cell's highlight. A positive interval with highlighting
            /// enabled stores an end time of now plus the interval and replaces any earlier entry,
            /// so repeated updates extend a highlight rather than stack it. A zero or negative
            /// interval, or disabled highlighting, removes the entry. The visible set, both timers
            /// and the cell's paint are then updated. Cells without a row or column are ignored.
            /// </summary>
            internal void UpdateHighlight(Cell cell, TimeSpan interval, Color color)
            {
                if (cell._row != null && cell._column != null)
                {
                    Int64 key = KeyBuilder.GetCellKey(cell._row.node, cell._column.impl._key);
                    if (interval.TotalMilliseconds > 0 && this.grid.Highlighting.Enabled)
                    {
                        DateTime endTime = DateTime.UtcNow + interval;
                        if (this.highlightContainer.ContainsKey(key))
                        {
                            this.highlightContainer[key] = new HighlightInfo(endTime, interval, color);
                        }
                        else
                        {
                            this.highlightContainer.Add(key, new HighlightInfo(endTime, interval, color));
                        }
                    }
                    else
                    {
                        this.highlightContainer.Remove(key);
                    }

                    this.UpdateHighlightVisibleContainer(cell);

                    cell.Invalidate();
                    this.UpdateHighlightCleanTimer();
                }
            }

            /// <summary>
            /// Keeps the purge timer running only while stored highlights exist, so an empty
            /// container produces no ticks.
            /// </summary>
            private void UpdateHighlightCleanTimer()
            {
                if (this.highlightContainer.Count > 0)
                {
                    if (!this.invalidateCleanTimer.Enabled)
                    {
                        this.invalidateCleanTimer.Start();
                    }
                }
                else
                {
                    if (this.invalidateCleanTimer.Enabled)
                    {
                        this.invalidateCleanTimer.Stop();
                    }
                }
            }

            /// <summary>
            /// Returns the time left on the cell's highlight, or zero when the cell lacks a row or
            /// column or has no entry. As a side effect, an expired entry is removed from both
            /// containers, the cell is repainted and the purge timer may stop. A call that only
            /// reads the value can therefore also clean up.
            /// </summary>
            internal TimeSpan RemainingHighlight(Cell cell)
            {
                TimeSpan remain = TimeSpan.Zero;
                if (cell._row != null && cell._column != null)
                {
                    Int64 key = KeyBuilder.GetCellKey(cell._row.node, cell._column.impl._key);
                    HighlightInfo hli;
                    if (this.highlightContainer.TryGetValue(key, out hli))
                    {
                        remain = hli.EndTime - DateTime.UtcNow;
                        if (remain <= TimeSpan.Zero)
                        {
                            remain = TimeSpan.Zero;
                            this.highlightContainer.Remove(key);
                            this.highlightVisibleCells.Remove(key);
                            cell.Invalidate();
                            this.UpdateHighlightCleanTimer();
                        }
                    }
                }
                return remain;
            }

            /// <summary>
            /// Returns the interval the cell's highlight was started with. It falls back to the
            /// grid-wide Highlighting.Interval when the cell has no entry, lacks a row or column,
            /// or its stored interval is negative.
            /// </summary>
            internal TimeSpan TotalHighlightInterval(Cell cell)
            {
                TimeSpan total = this.grid.Highlighting.Interval;
                if (cell._row != null && cell._column != null)
                {
                    Int64 key = KeyBuilder.GetCellKey(cell._row.node, cell._column.impl._key);
                    HighlightInfo hli;
                    if (this.highlightContainer.TryGetValue(key, out hli))
                    {
                        total = (hli.Interval >= TimeSpan.Zero) ? hli.Interval : total;
                    }
                }
                return total;
            }

            /// <summary>
            /// Updates this cell's place in highlightVisibleCells: it stays or is added only while
            /// its highlight is running and its visible bounds have positive width and height. A
            /// cell whose highlight has ended is repainted once more and removed. Afterwards, the
            /// repaint timer runs only while the set is nonempty. The RemainingHighlight call can
            /// itself remove an expired entry.
            /// </summary>
            internal void UpdateHighlightVisibleContainer(Cell cell)
            {
                if (cell._row != null && cell._column != null)
                {
                    Int64 key = KeyBuilder.GetCellKey(cell._row.node, cell._column.impl._key);
                    if (!Object.Equals(this.RemainingHighlight(cell), TimeSpan.Zero))
                    {
                        Rectangle vBounds = cell.VisibleBounds;
                        if (this.highlightVisibleCells.ContainsKey(key))
                        {
                            if (vBounds.Height <= 0 || vBounds.Width <= 0)
                            {
                                this.highlightVisibleCells.Remove(key);
                            }
                            else
                            {
                                // The stored Cell is replaced by the instance just passed in for
                                // the same key.
                                this.highlightVisibleCells[key] = cell;
                            }
                        }
                        else if (vBounds.Height > 0 && vBounds.Width > 0)
                        {
                            this.highlightVisibleCells.Add(key, cell);
                        }
                    }
                    else
                    {
                        if (this.highlightVisibleCells.ContainsKey(key))
                        {
                            // Repaints the stored cell so that its highlight disappears from the
                            // screen.
                            this.highlightVisibleCells[key].Invalidate();
                            this.highlightVisibleCells.Remove(key);
                        }
                    }
                }

                if (this.highlightVisibleCells.Count > 0)
                {
                    if (!this.invalidateTimer.Enabled)
                    {
                        // RefreshInterval is read only when the timer starts, so a change to it
                        // takes effect after the timer next stops and starts again.
                        this.invalidateTimer.Interval = (Int32)this.grid.Highlighting.RefreshInterval.TotalMilliseconds;
                        this.invalidateTimer.Start();
                    }
                }
                else
                {
                    if (this.invalidateTimer.Enabled)
                    {
                        this.invalidateTimer.Stop();
                    }
                }

            }

            /// <summary>
            /// On each tick, repaints the visible highlighted cells when fading is on, then
            /// rechecks each one so that expired or scrolled-out cells leave the set. The values
            /// are copied into a list first, because UpdateHighlightVisibleContainer removes
            /// dictionary entries during the loop, and changing a Dictionary breaks an enumeration
            /// that is still running over it.
            /// </summary>
            private void OnInvalidateTimerTick(Object sender, EventArgs e)
            {

                if (this.highlightVisibleCells.Count > 0)
                {
                    IList<Cell> vCells = new List<Cell>(highlightVisibleCells.Values);
                    foreach (Cell cell in vCells)
                    {
                        if (this.grid.Highlighting.Fading)
                        {
                            cell.Invalidate();
                        }
                        this.UpdateHighlightVisibleContainer(cell);
                    }
                }
            }

            /// <summary>
            /// Purges expired entries in two passes: it collects the keys first, because a
            /// Dictionary cannot change while it is being enumerated. One UtcNow reading is used
            /// for every entry. Only highlightContainer is cleaned here. The timer stops once
            /// nothing remains.
            /// </summary>
            private void OnInvalidateCleanTimerTick(Object sender, EventArgs e)
            {
                if (this.highlightContainer.Count > 0)
                {
                    List<Int64> overflowingHighlights = new List<Int64>();
                    DateTime utcNow = DateTime.UtcNow;
                    foreach (KeyValuePair<Int64, HighlightInfo> item in this.highlightContainer)
                    {
                        HighlightInfo hli = item.Value;
                        TimeSpan remain = hli.EndTime - utcNow;
                        if (remain <= TimeSpan.Zero)
                        {
                            overflowingHighlights.Add(item.Key);
                        }
                    }
                    foreach (Int64 key in overflowingHighlights)
                    {
                        this.highlightContainer.Remove(key);
                    }
                }
                this.UpdateHighlightCleanTimer();
            }

            /// <summary>
            /// Top-level paint for the clip rectangle. When the license manager's key is null or
            /// empty, it paints the main header and walks the rows downward from the top of the
            /// scrollable clip. For each row it paints any child header above it and then the group
            /// or data row. It then paints hierarchy lines, full-height vertical column lines below
            /// the last row, the lasso selection and the status message. Otherwise it paints a
            /// white area with text built from the license manager's values.
            /// </summary>
            internal void PaintBounds(Rectangle clipBounds, Graphics graphics)
            {
                // clipBounds is replaced by the value PaintTopHeader returns, so the caller's
                // rectangle is kept here for the lasso.
                Rectangle oldClipBounds = clipBounds;
                if (String.IsNullOrEmpty(LicenseManager.Current.GetLicenseKey()))
                {
                    String lateMessage = LicenseManager.Current.GetStatusMessage();
                    clipBounds = this.PaintTopHeader(clipBounds, graphics);
                    Rectangle scrollableBounds = Rectangle.Intersect(this.GridLayout.ScrollableLayout.Bounds, clipBounds);
                    if (scrollableBounds.Height > 0 && scrollableBounds.Width > 0)
                    {
                        Node node;
                        // HitTest finds the node at the current top Y. The loop moves that Y to
                        // each painted row's bottom and ends when no node is found or the clip is
                        // used up.
                        while ((node = this.GridLayout.ScrollableLayout.HitTest(scrollableBounds.Y)) != null)
                        {
                            Row row = node.Row;
                            Rectangle rowBounds = row.Bounds;
                            // A child header is painted only when the remaining clip starts above
                            // the child row, so the header band above it is part of the repaint.
                            if (scrollableBounds.Y < rowBounds.Y && row.Parent != null)
                            {
                                this.PaintChildHeader(graphics, rowBounds, clipBounds, row);
                            }
                            Rectangle bounds = rowBounds;
                            // Widening the area to start at X 0 brings the indent to the left of
                            // the row into the paint area.
                            bounds.Width += bounds.X;
                            bounds.X = 0;
                            bounds.Intersect(scrollableBounds);
                            if (bounds.Width > 0 && bounds.Height > 0)
                            {
                                if (node.IsGroup)
                                {
                                    this.PaintGroupRow(row, rowBounds, bounds, graphics);
                                }
                                else
                                {
                                    this.PaintRow(row, rowBounds, bounds, graphics);
                                }
                            }

                            // Shrinks the remaining clip by the part just painted. Example: clip Y
                            // 100 with height 200 and a row ending at 130 leaves Y 130 with height
                            // 170.
                            scrollableBounds.Height -= rowBounds.Bottom - scrollableBounds.Top;
                            scrollableBounds.Y = rowBounds.Bottom;
                            if (scrollableBounds.Height <= 0)
                            {
                                break;
                            }
                        }
                        // Вертикальные линии для раскрытых строк выше верхней видимой строки
                        Row topRow = this.grid.Rows[this.ScrollManager.VerticalPosition];
                        // The walk starts at the top row's parent, because the loop that follows
                        // paints the top row itself.
                        topRow = topRow != null ? topRow.Parent : null;
                        for (; topRow != null; topRow = topRow.Parent)
                        {
                            this.PaintHierarchicalLines(topRow, clipBounds, graphics);
                        }

                        // Paints hierarchy lines for each row from the scroll position through the
                        // bottom visible index.
                        for (Int32 i = this.ScrollManager.VerticalPosition; i < this.grid.Rows.Count && i <= this.GridLayout.ScrollableLayout.BottomVisibleIndex; i++)
                        {
                            this.PaintHierarchicalLines(this.grid.Rows[i], clipBounds, graphics);
                        }

                        Row lastRow = this.grid.Rows[this.GridLayout.ScrollableLayout.BottomVisibleIndex];
                        // Full-height lines fill the area below the last visible row. With no such
                        // row, they fill the whole scrollable area.
                        Rectangle fillVerticalLinesRect = this.GridLayout.ScrollableLayout.Bounds;
                        if (lastRow != null)
                        {
                            fillVerticalLinesRect.Height = Math.Max(0, this.GridLayout.ScrollableLayout.Bounds.Bottom - lastRow.Bounds.Bottom);
                            fillVerticalLinesRect.Y = lastRow.Bounds.Bottom;
                        }
                        Rectangle verticalFullLinesBounds = Rectangle.Intersect(fillVerticalLinesRect, clipBounds);
                        if (verticalFullLinesBounds.Width > 0 && verticalFullLinesBounds.Height > 0 && this.gridAppearance.VerticalLines && this.gridAppearance.VerticalFullSizeLines)
                        {
                            Header mainHeader = this.headerCollection.Count > 0 ? this.headerCollection[0] : null;
                            if (mainHeader != null)
                            {
                                Int32 indent = PaintHelper.HierarchicalIndent(this.grid, 0);
                                Column column = mainHeader.impl.HitTest(verticalFullLinesBounds.X);
                                if (column != null)
                                {
                                    while (column != null)
                                    {
                                        Header.Impl.XVector vector = mainHeader.impl.GetVirtualXVector(column);
                                        // Each line is drawn one pixel inside the column's right
                                        // edge, shifted right by the top-level hierarchy indent.
                                        Int32 verticalX = indent + vector.X + vector.Width - 1;
                                        using (Pen vPen = new Pen(this.grid.Appearance.VerticalLinesColor, 1.0F))
                                        {
                                            graphics.DrawLine(vPen, new Point(verticalX, verticalFullLinesBounds.Top), new Point(verticalX, verticalFullLinesBounds.Bottom - 1));
                                        }
                                        column = mainHeader.VisibleColumns[column.VisibleIndex + 1];
                                        // The line is drawn before this check, so one line past
                                        // the clip's right edge can be painted before the loop
                                        // stops.
                                        if (verticalX > verticalFullLinesBounds.Right)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    this.PaintLassoSelection(oldClipBounds, graphics);
                    // Drawn last so that the message lies over the rows, aligned to the
                    // bottom-right corner of the client area.
                    if (!String.IsNullOrEmpty(lateMessage))
                    {
                        using (Font messageFont = new Font(SystemFonts.DialogFont, FontStyle.Bold))
                        {
                            using (StringFormat stringFormat = new StringFormat())
                            {
                                stringFormat.Alignment = StringAlignment.Far;
                                stringFormat.LineAlignment = StringAlignment.Far;
                                graphics.DrawString(lateMessage, messageFont, Brushes.Brown, this.grid.ClientRectangle, stringFormat);
                            }
                        }
                    }
                }
                else
                {
                    // The flag makes this full invalidate happen only once, so the whole client
                    // area is repainted with this screen rather than only the current clip.
                    if (!this.illegalLicenseInvalidated)
                    {
                        this.illegalLicenseInvalidated = true;
                        this.grid.Invalidate(false);
                    }

                    graphics.FillRectangle(Brushes.White, clipBounds);
                    using (StringFormat format = new StringFormat())
                    {
                        using (Font font = new Font("Microsoft Sans Serif", 10.0F))
                        {
                            StringBuilder builder = new StringBuilder();
                            // The key text comes first, followed by a blank line.
                            builder.AppendFormat(LicenseManager.Current.GetLicenseKey(), new Object[0]);
                            builder.AppendLine();
                            builder.AppendLine();
                            // The name lines appear when either registered value is nonempty, and
                            // a null value prints as empty text.
                            if (!String.IsNullOrEmpty(LicenseManager.GetRegisteredKey()) || !String.IsNullOrEmpty(LicenseManager.GetRegisteredSecret()))
                            {
                                builder.AppendFormat("License name: {0}", LicenseManager.GetRegisteredKey() ?? String.Empty);
                                builder.AppendLine();
                                builder.AppendFormat("Licensed to: {0}", LicenseManager.GetRegisteredSecret() ?? String.Empty);
                                builder.AppendLine();
                                builder.AppendLine();
                            }
                            builder.AppendLine();
                            builder.AppendFormat("Copyright (C) 2007-2011 Cysavan Software Ltd.");
                            format.Trimming = StringTrimming.Word;
                            Rectangle bounds = this.grid.ClientRectangle;
                            // Leaves a 10-pixel top margin.
                            bounds.Y += 10;
                            bounds.Height -= 10;
                            graphics.DrawString(builder.ToString(), font, Brushes.Black, bounds, format);
                        }
                    }
                }
            }

            /// <summary>
            /// Paints Headers[0] across the client width, starting after the level -1 hierarchy
            /// indent and as tall as the header, and returns the clip from
            /// PaintHeaderWithRowSelector. With no main header, it paints nothing and returns the
            /// clip unchanged.
            /// </summary>
            internal Rectangle PaintTopHeader(Rectangle clipBounds, Graphics graphics)
            {
                Header mainHeader = this.grid.Headers[0];
                Int32 headerHeight = mainHeader != null ? Helper.GetHeaderHeight(mainHeader) : 0;
                Rectangle bounds = this.grid.ClientRectangle;
                bounds.Height = headerHeight;
                Int32 hIndent = PaintHelper.HierarchicalIndent(this.grid, -1);
                bounds.X += hIndent;
                bounds.Width -= hIndent;
                return mainHeader != null ? this.PaintHeaderWithRowSelector(mainHeader, null, bounds, clipBounds, graphics) : clipBounds;
            }

            /// <summary>
            /// Paints a child row's header in the band just above the row when the parent row
            /// allows a sub-header. Columns with a pending adjust request are sized first and the
            /// request is cleared, so the header is measured with final widths. The band is
            /// indented by the hierarchy indent of the level above the row.
            /// </summary>
            internal void PaintChildHeader(Graphics graphics, Rectangle rowBounds, Rectangle clipBounds, Row row)
            {
                Row parentRow = row.Parent;
                if (parentRow != null)
                {
                    Header childHeader = row.Header;
                    if (childHeader != null && parentRow.node.CanShowSubHeader)
                    {
                        foreach (Column column in childHeader.VisibleColumns)
                        {
                            if (!Object.Equals(Column.Impl.AdjustType.None, column.impl._adjustType))
                            {
                                // The first argument is true only for a CellsAndCaptions request.
                                column.Adjust(Object.Equals(Column.Impl.AdjustType.CellsAndCaptions, column.impl._adjustType), true);
                                column.impl._adjustType = Column.Impl.AdjustType.None;
                            }
                        }

                        Int32 headerHeight = Helper.GetHeaderHeight(childHeader);
                        Rectangle bounds = this.grid.ClientRectangle;
                        bounds.Y = rowBounds.Y - headerHeight;
                        bounds.Height = headerHeight;
                        Int32 hIndent = PaintHelper.HierarchicalIndent(this.grid, row.node.RealLevel - 1);
                        bounds.X += hIndent;
                        bounds.Width -= hIndent;
                        this.PaintHeaderWithRowSelector(childHeader, parentRow, bounds, clipBounds, graphics);
                    }
                }
            }

            /// <summary>
            /// Paints a header through the grid's paint-header event. The filter part is left out
            /// when the header has no filter or the filter is being edited. A handler may paint the
            /// header and set Handled; otherwise the default painting of every requested part runs.
            /// </summary>
            internal void PaintHeader(Rectangle bounds, Rectangle clipBounds, Header header, Row parentRow, Graphics graphics)
            {
                PaintPart partToPaint = PaintPart.All;
                if (header.impl.Filter == null || header.impl.FilterEditing)
                {
                    partToPaint &= ~PaintPart.Filter;
                }
                PaintHeaderEventArgs e = new PaintHeaderEventArgs(this.grid, header, parentRow, bounds, clipBounds, graphics, this.grid.impl.Render, partToPaint);
                if (this.grid.paintHeaderHandler != null)
                {
                    this.grid.paintHeaderHandler(this.grid, e);
                }
                if (!e.Handled)
                {
                    e.PaintAll();
                }
            }


        }

    }
}
