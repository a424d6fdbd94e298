using System;

namespace Cysavan.Net.Ui
{
    /// <summary>
    /// Sides of a rectangle that get a border.
    /// </summary>
    [Flags]
    public enum BorderSide
    {
        /// <summary>No side.</summary>
        None = 0,
        /// <summary>The left side.</summary>
        Left = 1,
        /// <summary>The top side.</summary>
        Top = 2,
        /// <summary>The right side.</summary>
        Right = 4,
        /// <summary>The bottom side.</summary>
        Bottom = 8,
        /// <summary>All four sides.</summary>
        All = Left | Top | Right | Bottom
    }
}
