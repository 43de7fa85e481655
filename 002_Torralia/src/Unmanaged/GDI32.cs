/*
 * Declares gdi32 entry points for creating and freeing device contexts, bitmaps and fonts,
 * selecting objects into a context, copying DIB pixels to a device, and drawing and measuring
 * text. Every handle comes back as a raw IntPtr with no SafeHandle wrapping, so whoever creates
 * one must release it with DeleteObject or DeleteDC. The usual GDI order holds: create a
 * compatible DC and bitmap, select the bitmap in while keeping the returned object, draw, select
 * the old object back, then delete both.
 */
namespace Torralia.Unmanaged
{
    using System;
    using System.Runtime.InteropServices;
    using Torralia.Unmanaged.Enumerations;
    using Torralia.Unmanaged.Structures;

    internal static class GDI32
    {
        /// <summary>
        /// Returns the object of the same kind that was previously selected; put it back before
        /// deleting either the DC or the new object, because GDI will not delete an object still
        /// selected into a DC.
        /// </summary>
        [DllImport("gdi32")]
        internal static extern IntPtr SelectObject(
            IntPtr hdc,
            IntPtr hObject);

        [DllImport("gdi32")]
        internal static extern int DeleteObject(
            IntPtr hObject);

        [DllImport("gdi32")]
        internal static extern IntPtr CreateCompatibleDC(
            IntPtr hdc);

        [DllImport("gdi32")]
        internal static extern IntPtr CreateCompatibleBitmap(
            IntPtr hdc,
            int width,
            int height);

        [DllImport("gdi32")]
        internal static extern int SetDIBitsToDevice(
            IntPtr hdc,
            int x,
            int y,
            int dx,
            int dy,
            int SrcX,
            int SrcY,
            int Scan,
            int NumScans,
            IntPtr Bits,
            IntPtr BitsInfo,
            int wUsage);

        [DllImport("gdi32", CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateDC(
            string lpDriverName,
            IntPtr lpDeviceName,
            IntPtr lpOutput,
            IntPtr lpInitData);

        [DllImport("gdi32")]
        internal static extern int DeleteDC(
            IntPtr hdc);

        /// <summary>
        /// No CharSet is given here or on TextOut, so the string is marshalled with the default
        /// ANSI conversion, and the count is the number of characters to draw.
        /// </summary>
        [DllImport("gdi32")]
        internal static extern int ExtTextOut(
            IntPtr hdc,
            int x,
            int y,
            ETOOptions wOptions,
            ref RECT lpRect,
            string lpString,
            int cbCount,
            int[] lpDx);

        [DllImport("gdi32")]
        internal static extern bool TextOut(
            IntPtr hdc,
            int nXStart,
            int nYStart,
            string lpString,
            int cbString);

        [DllImport("gdi32")]
        internal static extern int SetTextColor(IntPtr hdc, int crColor);

        [DllImport("gdi32")]
        internal static extern int SetBkColor(IntPtr hdC, int crColor);

        [DllImport("gdi32")]
        internal static extern int SetBkMode(IntPtr hdc, BackgroundMode iBkMode);

        [DllImport("gdi32")]
        internal static extern bool GetTextExtentPoint32(
            IntPtr hdc,
            string lpString,
            int cbString,
            out SIZE lpSize);

        /// <summary>
        /// lpnFit receives how many characters fit within nMaxExtent; a non-null alpDx must point
        /// to at least cchString ints, which receive cumulative extents, hence the unsafe pointer.
        /// </summary>
        [DllImport("gdi32")]
        internal static extern unsafe bool GetTextExtentExPoint(
            IntPtr hdc,
            string lpszStr,
            int cchString,
            int nMaxExtent,
            out int lpnFit,
            int* alpDx,
            out SIZE lpSize);

        [DllImport("gdi32")]
        internal static extern uint SetTextAlign(
            IntPtr hdc,
            FMode fMode);

        /// <summary>
        /// Declared with the Unicode charset, so TEXTMETRIC must match the wide-character layout.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetTextMetrics(
            IntPtr hdc,
            out TEXTMETRIC lptm);

        [DllImport("gdi32")]
        internal static extern IntPtr CreateFontIndirect([In][MarshalAs(UnmanagedType.LPStruct)] ref LOGFONT lplf);
    }
}
