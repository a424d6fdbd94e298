/*
 * Holds the grid's appearance settings (even, odd and group rows, the group and column panels,
 * group-row text and image settings, and grid line flags and colors) and converts them to and from
 * a string-based snapshot. The constructor wraps each row and panel appearance default from
 * Preferences.Grid in a proxy that gets a change method of the owning grid Impl as its callback:
 * row and group-row edits go to FireAppearanceChanged, panel edits to FireAppearanceHeaderChanged.
 * The ShouldSerialize methods decide which appearances differ from their defaults.
 * GridAppearanceSerializationState uses them to keep only those values as invariant strings, and
 * the SerializationState setter parses the strings back, turning absent ones into defaults. The
 * snapshot itself can be written through ISerializable and read from XML attributes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;
using Cysavan.Net.Internal;
using Cysavan.Net.Properties;
using Cysavan.Net.TypeConverters;

namespace Cysavan.Net.Ui
{
    public partial class Grid
    {
        /// <summary>
        /// Specifies appearance of the grid. This appearance can be redefined for headers, columns, rows or in cells
        /// </summary>
        public sealed partial class GridAppearance
        {
            /// <summary>
            /// Builds every proxy from a default value and the grid's change methods before storing
            /// gridImpl, so the proxies never read _gridImpl; they hold the delegates bound to
            /// gridImpl directly.
            /// </summary>
            internal GridAppearance(Impl gridImpl)
            {
                // The group-row image settings start with MiddleLeft alignment, the same value
                // ShouldSerializeGroupRowsImageSettings compares against, so a freshly built
                // instance is not serialized.
                _groupRowImageSettings = new ProxyImageSettings(new ImageSettings { Alignment = ContentAlignment.MiddleLeft },
                new ProxyImageSettings.ImageSettingsChangedHandler(gridImpl.FireAppearanceChanged));

                _groupRowTextSettings = new ProxyTextSettings(new TextSettings(), new ProxyTextSettings.TextSettingsChangedHandler(gridImpl.FireAppearanceChanged));

                // Row-level appearances (group, even, odd) report changes through
                // FireAppearanceChanged; each is seeded from its Preferences.Grid default and then
                // has Update() called once before use.
                _groupRowAppearance = new ProxyAppearance(Preferences.Grid.GroupRowAppearance,
                    new ProxyAppearance.AppearanceCallback(gridImpl.FireAppearanceChanged));

                _groupRowAppearance.Update();

                _evenAppearance = new ProxyAppearance(Preferences.Grid.EvenRowsAppearance,
                    new ProxyAppearance.AppearanceCallback(gridImpl.FireAppearanceChanged));

                _evenAppearance.Update();

                _oddAppearance = new ProxyAppearance(Preferences.Grid.OddRowsAppearance,
                    new ProxyAppearance.AppearanceCallback(gridImpl.FireAppearanceChanged));

                _oddAppearance.Update();

                // The two panel appearances use FireAppearanceHeaderChanged instead, so panel
                // edits go through the grid's header change path rather than the row one.
                _groupPanelAppearance = new ProxyAppearance(Preferences.Grid.GroupPanelAppearance,
                    new ProxyAppearance.AppearanceCallback(gridImpl.FireAppearanceHeaderChanged));

                _groupPanelAppearance.Update();

                _columnPanelAppearance = new ProxyAppearance(Preferences.Grid.ColumnPanelAppearance,
                    new ProxyAppearance.AppearanceCallback(gridImpl.FireAppearanceHeaderChanged));

                _columnPanelAppearance.Update();

                // Assigned last; GroupRowsTextAlignment checks this field for null before raising
                // a change.
                _gridImpl = gridImpl;
            }

            #region Properties

            /// <summary>
            /// The setter does not swap the proxy instance; it passes the new value to Update, so
            /// the getter keeps returning the same proxy object that is wired to the grid callback.
            /// </summary>
            [Description("Appearance of even rows"),
                RefreshProperties(RefreshProperties.All)]
            public Appearance EvenRows
            {
                get { return _evenAppearance; }
                set { _evenAppearance.Update(value); }
            }

            [Description("Appearance of odd rows"),
                RefreshProperties(RefreshProperties.All)]
            public Appearance OddRows
            {
                get { return _oddAppearance; }
                set { _oddAppearance.Update(value); }
            }

            [Description("Appearance of group rows"),
                RefreshProperties(RefreshProperties.All)]
            public Appearance GroupRows
            {
                get { return _groupRowAppearance; }
                set { _groupRowAppearance.Update(value); }
            }

            /// <summary>
            /// Read-only in code; DesignerSerializationVisibility.Content makes the designer
            /// persist the sub-properties of this object instead of assigning a new instance.
            /// </summary>
            [Description("Settings for images in the group row"),
                RefreshProperties(RefreshProperties.All),
                DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public ImageSettings GroupRowsImageSettings
            {
                get { return _groupRowImageSettings; }
            }

            [Description("Settings for text in the group row"),
                RefreshProperties(RefreshProperties.All),
                DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public TextSettings GroupRowsTextSettings
            {
                get { return _groupRowTextSettings; }
            }

            [Description("Alignment of the text in the group row"),
                RefreshProperties(RefreshProperties.All),
                DefaultValue(ContentAlignment.MiddleLeft)]
            public ContentAlignment GroupRowsTextAlignment
            {
                get { return _groupRowTextAlignment; }
                // Raises FireAppearanceChanged only when the value actually changes, so assigning
                // the current alignment again (for example MiddleLeft over MiddleLeft) triggers no
                // redraw notification.
                set
                {
                    if (!Equals(_groupRowTextAlignment, value))
                    {
                        _groupRowTextAlignment = value;

                        // _gridImpl is null only before the constructor's final assignment; the
                        // check keeps this setter usable in that window.
                        if (_gridImpl != null)
                        {
                            _gridImpl.FireAppearanceChanged();
                        }
                    }
                }
            }

            [Description("Appearance of the group panel"),
                RefreshProperties(RefreshProperties.All)]
            public Appearance GroupPanel
            {
                get { return _groupPanelAppearance; }
                set { _groupPanelAppearance.Update(value); }
            }

            [Description("Appearance of the column panel"),
                RefreshProperties(RefreshProperties.All)]
            public Appearance ColumnPanel
            {
                get { return _columnPanelAppearance; }
                set { _columnPanelAppearance.Update(value); }
            }

            /// <summary>
            /// Unlike GroupRowsTextAlignment, this and the other line settings below only store the
            /// value and call no change method, so the grid picks up the new value only when it
            /// next reads it.
            /// </summary>
            [Description("Specifies whether the grid should display vertical lines between cells."),
                DefaultValue(false)]
            public bool VerticalLines
            {
                get { return _verticalLines; }
                set { _verticalLines = value; }
            }

            [Description("Specifies whether the grid should display horizontal lines between cells."),
                DefaultValue(false)]
            public bool HorizontalLines
            {
                get { return _horizontalLines; }
                set { _horizontalLines = value; }
            }

            /// <summary>
            /// The DefaultValue text "LightGray" matches the field initializer and the LightGray
            /// fallback used when restoring from SerializationState, so all three must be changed
            /// together.
            /// </summary>
            [Description("Color of vertical lines."),
                DefaultValue(typeof(Color), "LightGray")]
            public Color VerticalLinesColor
            {
                get { return _verticalLinesColor; }
                set { _verticalLinesColor = value; }
            }

            [Description("Color of horizontal lines."),
                DefaultValue(typeof(Color), "LightGray")]
            public Color HorizontalLinesColor
            {
                get { return _horizontalLinesColor; }
                set { _horizontalLinesColor = value; }
            }

            [Description("Specifies whether the grid should display vertical lines between cells if there are no specified rows."),
                DefaultValue(false)]
            public bool VerticalFullSizeLines
            {
                get { return _verticalFullSizeLines; }
                set { _verticalFullSizeLines = value; }
            }

            /// <summary>
            /// This is the only line flag whose default is true; the field initializer, this
            /// attribute and the snapshot's _horizontalFullSizeLines initializer all keep that
            /// value.
            /// </summary>
            [Description("Specifies whether the grid should display horizontal lines between cells if there are no specified columns."),
                DefaultValue(true)]
            public bool HorizontalFullSizeLines
            {
                get { return _horizontalFullSizeLines; }
                set { _horizontalFullSizeLines = value; }
            }

            #endregion // Properties ----------------------------------------------------------------------

            #region Serialization

            /// <summary>
            /// Returns true when the current even-row appearance differs, by Equals, from the
            /// Preferences default; the snapshot constructor uses this to decide whether to store a
            /// string or null.
            /// </summary>
            internal bool ShouldSerializeEvenRows()
            {
                return !Equals(Preferences.Grid.EvenRowsAppearance, EvenRows);
            }

            internal bool ShouldSerializeOddRows()
            {
                return !Equals(Preferences.Grid.OddRowsAppearance, OddRows);
            }

            internal bool ShouldSerializeGroupRows()
            {
                return !Equals(Preferences.Grid.GroupRowAppearance, GroupRows);
            }

            /// <summary>
            /// A new default instance is built on each call, with the same MiddleLeft alignment the
            /// constructor uses, and compared by Equals with the current settings.
            /// </summary>
            internal bool ShouldSerializeGroupRowsImageSettings()
            {
                ImageSettings defaultSettings =
                    new ImageSettings { Alignment = ContentAlignment.MiddleLeft };
                return !Equals(defaultSettings, GroupRowsImageSettings);
            }

            internal bool ShouldSerializeGroupRowsTextSettings()
            {
                return !Equals(new TextSettings(), GroupRowsTextSettings);
            }

            internal bool ShouldSerializeColumnPanel()
            {
                return !Equals(Preferences.Grid.ColumnPanelAppearance, ColumnPanel);
            }

            internal bool ShouldSerializeGroupPanel()
            {
                return !Equals(Preferences.Grid.GroupPanelAppearance, GroupPanel);
            }

            #endregion // Serialization  ---------------------------------------------

            /// <summary>
            /// Returns a fixed text from AssemblyProperties rather than a summary of the current
            /// values.
            /// </summary>
            public override string ToString()
            {
                return AssemblyProperties.GridAppearance;
            }

            /// <summary>
            /// These initializers define the defaults that the DefaultValue attributes and the
            /// serialization fallbacks repeat.
            /// </summary>
            Color _verticalLinesColor = Color.LightGray;
            Color _horizontalLinesColor = Color.LightGray;
            ContentAlignment _groupRowTextAlignment = ContentAlignment.MiddleLeft;
            bool _horizontalFullSizeLines = true;

            /// <summary>
            /// Two-argument Equals calls here resolve to the static object.Equals, which is true
            /// for two nulls, false for one null, and otherwise defers to the first argument's
            /// Equals. All fourteen settings must match, so equality depends on the value equality
            /// of Appearance, ImageSettings and TextSettings.
            /// </summary>
            public override bool Equals(object obj)
            {
                var appearance = obj as GridAppearance;
                return appearance != null &&
                       Equals(appearance.GroupRows, GroupRows) &&
                       Equals(appearance.GroupRowsImageSettings, GroupRowsImageSettings) &&
                       Equals(appearance.GroupRowsTextSettings, GroupRowsTextSettings) &&
                       Equals(appearance.GroupRowsTextAlignment, GroupRowsTextAlignment) &&
                       Equals(appearance.EvenRows, EvenRows) &&
                       Equals(appearance.OddRows, OddRows) &&
                       Equals(appearance.GroupPanel, GroupPanel) &&
                       Equals(appearance.ColumnPanel, ColumnPanel) &&
                       appearance._verticalLines.Equals(_verticalLines) &&
                       appearance._horizontalLines.Equals(_horizontalLines) &&
                       appearance._verticalLinesColor.Equals(_verticalLinesColor) &&
                       appearance._horizontalLinesColor.Equals(_horizontalLinesColor) &&
                       appearance._verticalFullSizeLines.Equals(_verticalFullSizeLines) &&
                       appearance._horizontalFullSizeLines.Equals(_horizontalFullSizeLines);
            }

            /// <summary>
            /// Combines the same fourteen values as Equals, so instances that are equal by Equals
            /// also get equal hashes as long as the component hash codes follow their own Equals.
            /// Each step multiplies the running value by 397 and XORs in the next hash, with null
            /// proxies counting as 0; for example, hashes 1 and 2 give (1 * 397) ^ 2 = 399.
            /// Products that overflow wrap around in the default unchecked context.
            /// </summary>
            public override int GetHashCode()
            {
                int result = (_groupRowAppearance != null ? _groupRowAppearance.GetHashCode() : 0);
                result = (result * 397) ^ (_groupRowImageSettings != null ? _groupRowImageSettings.GetHashCode() : 0);
                result = (result * 397) ^ (_groupRowTextSettings != null ? _groupRowTextSettings.GetHashCode() : 0);
                result = (result * 397) ^ _groupRowTextAlignment.GetHashCode();
                result = (result * 397) ^ (_evenAppearance != null ? _evenAppearance.GetHashCode() : 0);
                result = (result * 397) ^ (_oddAppearance !=null ? _oddAppearance.GetHashCode() : 0);
                result = (result * 397) ^ (_groupPanelAppearance != null ? _groupPanelAppearance.GetHashCode() : 0);
                result = (result * 397) ^ (_columnPanelAppearance != null ? _columnPanelAppearance.GetHashCode() : 0);
                result = (result * 397) ^ _verticalLines.GetHashCode();
                result = (result * 397) ^  _horizontalLines.GetHashCode();
                result = (result * 397) ^ _verticalLinesColor.GetHashCode();
                result = (result * 397) ^ _horizontalLinesColor.GetHashCode();
                result = (result * 397) ^ _verticalFullSizeLines.GetHashCode();
                result = (result * 397) ^ _horizontalFullSizeLines.GetHashCode();
                return result;
            }

            #region Serialization State



            /// <summary>
            /// Hidden from the property grid and the designer's own code serialization; this
            /// property is the path for saving and restoring appearance as strings.
            /// </summary>
            [
                DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
                Browsable(false)
            ]
            public GridAppearanceSerializationState SerializationState
            {
                get
                {
                    // Each read builds a new snapshot of the current values, so later edits to
                    // this appearance do not change a snapshot already taken.
                    return new GridAppearanceSerializationState(this);
                }
                set
                {
                    // A null state is ignored and leaves every setting as it is.
                    if (value != null)
                    {
                        // An empty or null string means the value was at its default when
                        // captured, and null is passed to the proxy's Update. A non-empty string
                        // is parsed with a new AppearanceConverter using the invariant culture,
                        // the same culture the snapshot used to write it.
                        EvenRows =
                            !string.IsNullOrEmpty(value.EvenRowAppearance) ?
                            (Appearance)new AppearanceConverter().ConvertFromInvariantString(value.EvenRowAppearance) :
                            null;

                        OddRows =
                            !string.IsNullOrEmpty(value.OddRowAppearance) ?
                            (Appearance)new AppearanceConverter().ConvertFromInvariantString(value.OddRowAppearance) :
                            null;

                        GroupRows =
                            !string.IsNullOrEmpty(value.GroupRowAppearance) ?
                            (Appearance)new AppearanceConverter().ConvertFromInvariantString(value.GroupRowAppearance) :
                            null;

                        GroupPanel =
                            !string.IsNullOrEmpty(value.GroupPanelAppearance) ?
                            (Appearance)new AppearanceConverter().ConvertFromInvariantString(value.GroupPanelAppearance) :
                            null;

                        ColumnPanel =
                            !string.IsNullOrEmpty(value.ColumnPanelAppearance) ?
                            (Appearance)new AppearanceConverter().ConvertFromInvariantString(value.ColumnPanelAppearance) :
                            null;

                        // The booleans are copied as they are, since the snapshot always holds
                        // them and never uses null for them.
                        VerticalLines = value.VerticalLines;
                        HorizontalLines = value.HorizontalLines;

                        VerticalFullSizeLines = value.VerticalFullSizeLines;
                        HorizontalFullSizeLines = value.HorizontalFullSizeLines;

                        // The snapshot stores null for LightGray, so an empty value here restores
                        // LightGray. Example: VerticalLinesColor equal to LightGray is captured as
                        // null and comes back as LightGray, while Red is captured as its invariant
                        // color string and parsed back with the Color type converter.
                        if (!string.IsNullOrEmpty(value.VerticalLinesColor))
                        {
                            TypeConverter converter = TypeDescriptor.GetConverter(typeof (Color));
                            VerticalLinesColor = (Color) converter.ConvertFromInvariantString(value.VerticalLinesColor);
                        }
                        else
                        {
                            VerticalLinesColor = Color.LightGray;
                        }

                        if (!string.IsNullOrEmpty(value.HorizontalLinesColor))
                        {
                            TypeConverter converter = TypeDescriptor.GetConverter(typeof (Color));
                            HorizontalLinesColor = (Color) converter.ConvertFromInvariantString(value.HorizontalLinesColor);
                        }
                        else
                        {
                            HorizontalLinesColor = Color.LightGray;
                        }
                    }
                }
            }
            #endregion // Serialization State -------------------------
        }

        /// <summary>
        /// State for serialization of <see cref="GridAppearance"/>
        /// </summary>
        public partial class GridAppearanceSerializationState : ISerializable, IXmlSerializable
        {
            /// <summary>
            /// The converters are shared by all snapshots; both are used only with
            /// invariant-culture conversions, so the stored strings do not depend on the current
            /// culture.
            /// </summary>
            static readonly TypeConverter _appearanceConverter = new AppearanceConverter();
            static readonly TypeConverter _colorConverter = TypeDescriptor.GetConverter(typeof (Color));
            /// <summary>
            /// For each appearance string, null means the value matched its default when captured.
            /// </summary>
            string _evenRowAppearance;
            string _oddRowAppearance;
            string _groupRowAppearance;
            string _groupPanelAppearance;
            string _columnPanelAppearance;

            bool _verticalLines;
            bool _horizontalLines;

            string _verticalLinesColor;
            string _horizontalLinesColor;

            bool _verticalFullSizeLines;
            /// <summary>
            /// Initialized to true to match the GridAppearance default, so a snapshot built with
            /// the parameterless constructor maps back to the default line settings.
            /// </summary>
            bool _horizontalFullSizeLines = true;

            /// <summary>
            /// Captures a GridAppearance: appearances are converted to strings only when their
            /// ShouldSerialize method reports a difference from the default, and otherwise stored
            /// as null.
            /// </summary>
            internal GridAppearanceSerializationState(GridAppearance appearance)
            {
                _evenRowAppearance = appearance.ShouldSerializeEvenRows()
                    ? _appearanceConverter.ConvertToInvariantString(appearance.EvenRows)
                    : null;
                _oddRowAppearance = appearance.ShouldSerializeOddRows()
                    ? _appearanceConverter.ConvertToInvariantString(appearance.OddRows)
                    : null;
                _groupRowAppearance = appearance.ShouldSerializeGroupRows()
                    ? _appearanceConverter.ConvertToInvariantString(appearance.GroupRows)
                    : null;
                _groupPanelAppearance = appearance.ShouldSerializeGroupPanel()
                    ? _appearanceConverter.ConvertToInvariantString(appearance.GroupPanel)
                    : null;
                _columnPanelAppearance = appearance.ShouldSerializeColumnPanel()
                    ? _appearanceConverter.ConvertToInvariantString(appearance.ColumnPanel)
                    : null;

                // Colors follow the same rule, but against the fixed default LightGray rather than
                // a Preferences value.
                _verticalLinesColor = !Equals(appearance.VerticalLinesColor, Color.LightGray)
                    ? _colorConverter.ConvertToInvariantString(appearance.VerticalLinesColor)
                    : null;
                _horizontalLinesColor = !Equals(appearance.HorizontalLinesColor, Color.LightGray)
                    ? _colorConverter.ConvertToInvariantString(appearance.HorizontalLinesColor)
                    : null;
                _horizontalLinesColor = !Equals(appearance.HorizontalLinesColor, Color.LightGray)
                    ? _colorConverter.ConvertToInvariantString(appearance.HorizontalLinesColor)
                    : null;

                // The four line flags are stored unconditionally.
                _verticalLines = appearance.VerticalLines;
                _horizontalLines = appearance.HorizontalLines;

                _verticalFullSizeLines = appearance.VerticalFullSizeLines;
                _horizontalFullSizeLines = appearance.HorizontalFullSizeLines;
            }

            /// <summary>
            /// ctor
            /// </summary>
            public GridAppearanceSerializationState()
            {
            }

            /// <summary>
            /// Reads back exactly the keys that GetObjectData writes, under the same
            /// AssemblyProperties names, so the two must be kept in step when a field is added or
            /// renamed.
            /// </summary>
            protected internal GridAppearanceSerializationState(SerializationInfo info, StreamingContext context)
            {
                _evenRowAppearance = info.GetString(AssemblyProperties.EvenRowAppearance);
                _oddRowAppearance = info.GetString(AssemblyProperties.OddRowAppearance);
                _groupRowAppearance = info.GetString(AssemblyProperties.GroupRowAppearance);
                _groupPanelAppearance = info.GetString(AssemblyProperties.GroupPanelAppearance);
                _columnPanelAppearance = info.GetString(AssemblyProperties.ColumnPanelAppearance);

                _verticalLines = info.GetBoolean(AssemblyProperties.VerticalLines);
                _horizontalLines = info.GetBoolean(AssemblyProperties.HorizontalLines);

                _verticalLinesColor = info.GetString(AssemblyProperties.VerticalLinesColor);
                _horizontalLinesColor = info.GetString(AssemblyProperties.HorizontalLinesColor);

                _verticalFullSizeLines = info.GetBoolean(AssemblyProperties.VerticalFullSizeLines);
                _horizontalFullSizeLines = info.GetBoolean(AssemblyProperties.HorizontalFullSizeLines);
            }

            internal string EvenRowAppearance
            {
                get { return _evenRowAppearance; }
            }

            internal string OddRowAppearance
            {
                get { return _oddRowAppearance; }
            }

            internal string GroupRowAppearance
            {
                get { return _groupRowAppearance; }
            }

            internal string GroupPanelAppearance
            {
                get { return _groupPanelAppearance; }
            }

            internal string ColumnPanelAppearance
            {
                get { return _columnPanelAppearance; }
            }

            internal bool VerticalLines
            {
                get { return _verticalLines; }
            }

            internal bool HorizontalLines
            {
                get { return _horizontalLines; }
            }

            internal string VerticalLinesColor
            {
                get { return _verticalLinesColor; }
            }

            internal string HorizontalLinesColor
            {
                get { return _horizontalLinesColor; }
            }

            internal bool VerticalFullSizeLines
            {
                get { return _verticalFullSizeLines; }
            }

            internal bool HorizontalFullSizeLines
            {
                get { return _horizontalFullSizeLines; }
            }

            #region ISerializable

            /// <summary>
            /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
            /// </summary>
            /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param><param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // Null strings are written as they are, so a default that was captured as null is
                // also restored as null.
                info.AddValue(AssemblyProperties.EvenRowAppearance, _evenRowAppearance);
                info.AddValue(AssemblyProperties.OddRowAppearance, _oddRowAppearance);
                info.AddValue(AssemblyProperties.GroupRowAppearance, _groupRowAppearance);
                info.AddValue(AssemblyProperties.GroupPanelAppearance, _groupPanelAppearance);
                info.AddValue(AssemblyProperties.ColumnPanelAppearance, _columnPanelAppearance);

                info.AddValue(AssemblyProperties.VerticalLines, _verticalLines);
                info.AddValue(AssemblyProperties.HorizontalLines, _horizontalLines);

                info.AddValue(AssemblyProperties.VerticalLinesColor, _verticalLinesColor);
                info.AddValue(AssemblyProperties.HorizontalLinesColor, _horizontalLinesColor);

                info.AddValue(AssemblyProperties.VerticalFullSizeLines, _verticalFullSizeLines);
                info.AddValue(AssemblyProperties.HorizontalFullSizeLines, _horizontalFullSizeLines);
            }

            #endregion // ISerializable ==============

            #region IXmlSerializable

            /// <summary>
            /// No schema is supplied for the XML form.
            /// </summary>
            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Every value is read as an attribute of the current element through the reader's
            /// indexer, which yields null for an absent attribute, so a missing appearance or color
            /// attribute ends up as a default once applied.
            /// </summary>
            public void ReadXml(System.Xml.XmlReader reader)
            {
                _evenRowAppearance = reader[AssemblyProperties.EvenRowAppearance];
                _oddRowAppearance = reader[AssemblyProperties.OddRowAppearance];
                _groupRowAppearance = reader[AssemblyProperties.GroupRowAppearance];
                _groupPanelAppearance = reader[AssemblyProperties.GroupPanelAppearance];
                _columnPanelAppearance = reader[AssemblyProperties.ColumnPanelAppearance];
                _verticalLinesColor = reader[AssemblyProperties.VerticalLinesColor];
                _horizontalLinesColor = reader[AssemblyProperties.HorizontalLinesColor];

                // The second argument to ParseToBool matches each field's default: false for three
                // of the flags and true only for HorizontalFullSizeLines.
                _verticalLines = ParseToBool(reader[AssemblyProperties.VerticalLines], false);
                _horizontalLines = ParseToBool(reader[AssemblyProperties.HorizontalLines], false);

                _verticalFullSizeLines = ParseToBool(reader[AssemblyProperties.VerticalFullSizeLines], false);
                _horizontalFullSizeLines = ParseToBool(reader[AssemblyProperties.HorizontalFullSizeLines], true);
            }

            #endregion // IXmlSerializable ==============
        }
    }
}
