namespace sybelio.Presentation.WPF
{
    using System.Windows;
    using System.Windows.Media;
    using sybelio.Native;

    /// <summary>
    /// Mouse position read from the system cursor rather than from WPF's mouse state, which is
    /// stale while a drag or capture elsewhere is in progress.
    /// </summary>
    public static class MouseHelpers
    {
        /// <summary>
        /// The cursor position relative to the given visual, in its device-independent units.
        /// </summary>
        public static Point GetCorrectPosition(Visual relativeTo)
        {
            POINT cursor;
            NativeMethods.GetCursorPos(out cursor);
            return relativeTo.PointFromScreen(new Point(cursor.x, cursor.y));
        }
    }
}
