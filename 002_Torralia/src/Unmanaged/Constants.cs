/*
 * Mirrors Win32 numeric values for icon resources, device-independent bitmaps, path length, mouse
 * wheel steps and simulated keyboard and mouse input, so callers can pass them straight to the
 * native functions.
 */
namespace Torralia.Unmanaged
{
    internal static class Constants
    {
        internal const short IMAGE_ICON = 1;

        internal const int LOAD_LIBRARY_AS_DATAFILE = 2;

        internal const int RT_ICON = 3;

        internal const int RT_GROUP_ICON = 14;

        internal const int BI_RGB = 0;

        internal const int DIB_RGB_COLOURS = 0;

        internal const int RGBQUAD_SIZE = 4;

        internal const int MAX_PATH = 260;

        /// <summary>
        /// One wheel notch; wheel deltas are reported in multiples of this, so dividing by it gives
        /// the notch count.
        /// </summary>
        internal const int WHEEL_DELTA = 120;

        internal const int KEYEVENTF_EXTENDEDKEY = 0x1;

        internal const int KEYEVENTF_KEYUP = 0x2;

        internal const int XBUTTON1 = 0x0001;

        internal const int XBUTTON2 = 0x0002;
    }
}
