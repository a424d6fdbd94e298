namespace Cysavan.Net.Editors
{
    /// <summary>
    /// Why editing a cell stopped.
    /// </summary>
    public enum StopEditReason
    {
        UserStop,
        Enter,
        SelectValue,
        Tab,
        ShiftTab,
        LButtonOutsideClick,
        Escape,
        Exception,
        Cancelled
    }
}
