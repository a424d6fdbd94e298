/*
 * Holds the grid's theme: seven Appearance values, each wrapped in a ProxyAppearance that shares
 * one change callback, plus selection, focus and background colors. The Appearance setters never
 * replace a proxy; they pass the new value to its Update, so a proxy returned by a getter is the
 * same object after later sets. The color setters store a changed value and invoke the callback
 * themselves. Equals compares all ten properties, and the private ShouldSerialize methods tell the
 * Windows Forms designer which properties to write: appearances when their proxy reports
 * SetterCalled, colors when they differ from the Preferences.Grid defaults.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cysavan.Net.Internal;

namespace Cysavan.Net.Ui
{
    /// <summary>
    ///   A powerful hierarchical event-driven .Net control with ultimate
    ///   performance.
    /// </summary>
    public partial class Grid : Control, ISupportInitialize
    {
        #region Nested type: ThemeAppearance

        public partial class ThemeAppearance
        {
            #region Constructors

            /// <summary>
            /// Wraps each given Appearance in its own ProxyAppearance bound to the same callback;
            /// the callback and the three colors are stored as passed, and the callback may be null
            /// because the color setters test it before calling.
            /// </summary>
            internal ThemeAppearance( Appearance columnNormal, Appearance columnHover,
                Appearance columnPressed, Appearance groupPanel, Appearance rowSelector,
                Appearance evenRow, Appearance oddRow, Color selection, Color focus,
                Color backColor, ProxyAppearance.AppearanceCallback callback )
            {
                if ( columnPressed == null )
                {
                    throw new ArgumentNullException( "columnNormal" );
                }
                if ( columnHover == null )
                {
                    throw new ArgumentNullException( "columnHover" );
                }
                if ( columnPressed == null )
                {
                    throw new ArgumentNullException( "columnPressed" );
                }
                if ( groupPanel == null )
                {
                    throw new ArgumentNullException( "groupPanel" );
                }
                if ( rowSelector == null )
                {
                    throw new ArgumentNullException( "rowSelector" );
                }
                if ( evenRow == null )
                {
                    throw new ArgumentNullException( "evenRow" );
                }
                if ( oddRow == null )
                {
                    throw new ArgumentNullException( "oddRow" );
                }


                // The proxies are created once here and kept for the theme's lifetime; the
                // property setters below update them in place rather than assigning new ones.
                _columnNormal = new ProxyAppearance( columnNormal, callback );
                _columnHover = new ProxyAppearance( columnHover, callback );
                _columnPressed = new ProxyAppearance( columnPressed, callback );
                _groupPanel = new ProxyAppearance( groupPanel, callback );
                _rowSelector = new ProxyAppearance( rowSelector, callback );
                _evenRow = new ProxyAppearance( evenRow, callback );
                _oddRow = new ProxyAppearance( oddRow, callback );

                _selection = selection;
                _focus = focus;
                _callback = callback;
                _backColor = backColor;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// The setter rejects null with an ArgumentNullException that carries no parameter
            /// name, then hands the value to the existing proxy's Update; the other six Appearance
            /// properties follow the same pattern.
            /// </summary>
            public Appearance ColumnNormal
            {
                get
                {
                    return _columnNormal;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _columnNormal.Update( value );
                }
            }

            public Appearance ColumnPressed
            {
                get
                {
                    return _columnPressed;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _columnPressed.Update( value );
                }
            }

            public Appearance ColumnHover
            {
                get
                {
                    return _columnHover;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _columnHover.Update( value );
                }
            }

            public Appearance GroupPanel
            {
                get
                {
                    return _groupPanel;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _groupPanel.Update( value );
                }
            }

            public Appearance RowSelector
            {
                get
                {
                    return _rowSelector;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _rowSelector.Update( value );
                }
            }

            public Appearance EvenRow
            {
                get
                {
                    return _evenRow;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _evenRow.Update( value );
                }
            }

            public Appearance OddRow
            {
                get
                {
                    return _oddRow;
                }
                set
                {
                    if ( value == null )
                    {
                        throw new ArgumentNullException();
                    }
                    _oddRow.Update( value );
                }
            }

            /// <summary>
            /// The setter does nothing when the new color equals the stored one, so the callback
            /// runs only on a real change and only if one was supplied; Focus and BackColor behave
            /// the same way.
            /// </summary>
            public Color Selection
            {
                get
                {
                    return _selection;
                }
                set
                {
                    if ( _selection != value )
                    {
                        _selection = value;
                        if ( _callback != null )
                        {
                            _callback();
                        }
                    }
                }
            }

            public Color Focus
            {
                get
                {
                    return _focus;
                }
                set
                {
                    if ( _focus != value )
                    {
                        _focus = value;
                        if ( _callback != null )
                        {
                            _callback();
                        }
                    }
                }
            }

            public Color BackColor
            {
                get
                {
                    return _backColor;
                }
                set
                {
                    if ( _backColor != value )
                    {
                        _backColor = value;
                        if ( _callback != null )
                        {
                            _callback();
                        }
                    }
                }
            }

            #endregion Properties

            #region Functions

            /// <summary>
            /// Uses the static object.Equals for each pair, which copes with null references;
            /// System.Drawing Color equality also compares the named-color state, so a named color
            /// and an identical ARGB value are not equal here.
            /// </summary>
            public override bool Equals( object obj )
            {
                var theme = obj as ThemeAppearance;
                return
                        theme != null &&
                                Equals( theme.ColumnNormal, ColumnNormal ) &&
                                        Equals( theme.ColumnPressed, ColumnPressed ) &&
                                                Equals( theme.ColumnHover, ColumnHover ) &&
                                                        Equals( theme.GroupPanel, GroupPanel ) &&
                                                                Equals( theme.RowSelector, RowSelector ) &&
                                                                        Equals( theme.EvenRow, EvenRow ) &&
                                                                                Equals( theme.OddRow, OddRow ) &&
                                                                                        Equals( theme.Selection, Selection ) &&
                                                                                                Equals( theme.Focus, Focus ) &&
                                                                                                        Equals( theme.BackColor, BackColor );
            }

            /// <summary>
            /// Combines only the ColumnNormal and ColumnPressed proxies, multiplying the first hash
            /// by 397 and XOR-ing in the second, with a null field counting as 0; themes that
            /// Equals accepts have equal values for both of these.
            /// </summary>
            public override int GetHashCode()
            {
                return ((_columnNormal != null
                                 ? _columnNormal.GetHashCode()
                                 : 0) * 397) ^ (_columnPressed != null
                                                        ? _columnPressed.GetHashCode()
                                                        : 0);
            }

            /// <summary>
            /// Found by the designer through the ShouldSerialize naming convention; returning the
            /// proxy's SetterCalled flag means the appearance is written out only when that flag is
            /// set, as for the other six appearance methods.
            /// </summary>
            private bool ShouldSerializeColumnNormal()
            {
                return _columnNormal.SetterCalled;
            }

            private bool ShouldSerializeColumnPressed()
            {
                return _columnPressed.SetterCalled;
            }

            private bool ShouldSerializeColumnHover()
            {
                return _columnHover.SetterCalled;
            }

            private bool ShouldSerializeGroupPanel()
            {
                return _groupPanel.SetterCalled;
            }

            private bool ShouldSerializeRowSelector()
            {
                return _rowSelector.SetterCalled;
            }

            private bool ShouldSerializeEvenRow()
            {
                return _evenRow.SetterCalled;
            }

            private bool ShouldSerializeOddRow()
            {
                return _oddRow.SetterCalled;
            }

            /// <summary>
            /// Selection is written only when it differs from Preferences.Grid.SelectionColor;
            /// Focus and BackColor compare against FocusColor and BackColor of the same preferences
            /// in the same way.
            /// </summary>
            private bool ShouldSerializeSelection()
            {
                return !Equals( Selection, Preferences.Grid.SelectionColor );
            }

            private bool ShouldSerializeFocus()
            {
                return !Equals( Focus, Preferences.Grid.FocusColor );
            }

            private bool ShouldSerializeBackColor()
            {
                return !Equals( BackColor, Preferences.Grid.BackColor );
            }

            #endregion Functions
        }

        #endregion Nested type: ThemeAppearance
    }
}
