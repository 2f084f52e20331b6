/*
 * Lazily supplies four DataGrid row bitmaps (pencil, error, right arrow and new-row star) from the
 * embedded resources of the System.Windows.Forms assembly. Each getter loads its bitmap on first
 * access and keeps it in a static field, so later calls return the same shared instance. The
 * assembly reference is likewise looked up once and reused by all four getters. When the assembly
 * has no resource of the requested name, a 16×16 bitmap with a text glyph is drawn instead and
 * cached the same way.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    internal static class ResourceCache
    {
        // Reference to cached property values

        // Images

        /// <summary>
        /// Static (shared) BitBlit Pencil Bitmap for the DataGrid
        /// </summary>
        private const string DataGridRowPencilBitmap = "System.Windows.Forms.DataGridRow.pencil.bmp";
        /// <summary>
        /// Static (shared) BitBlit Error Bitmap for the DataGrid
        /// </summary>
        private const string DataGridRowErrorBitmap = "System.Windows.Forms.DataGridRow.error.bmp";
        /// <summary>
        /// Static (shared) BitBlit Right Arrow Bitmap for the DataGrid
        /// </summary>
        private const string DataGridRowRightBitmap = "System.Windows.Forms.DataGridRow.right.bmp";
        /// <summary>
        /// Static (shared) BitBlit New Star Bitmap for the DataGrid
        /// </summary>
        private const string DataGridRowStarBitmap = "System.Windows.Forms.DataGridRow.star.bmp";

        // Cached References to Resources
        private static Assembly systemWindowsFormsAssembly;
        /// <summary>
        /// Each field is null until first requested; once set, it is never replaced or disposed
        /// here, so every caller shares the same instance.
        /// </summary>
        private static Bitmap dataGridRowPencil;
        private static Bitmap dataGridRowError;
        private static Bitmap dataGridRowRight;
        private static Bitmap dataGridRowStar;

        public static Bitmap DataGridRowPencil
        {
            get
            {
                // Manifest resource names are matched exactly, including case.
                if (dataGridRowPencil == null)
                {
                    if (systemWindowsFormsAssembly == null)
                    {
                        systemWindowsFormsAssembly = GetSystemWindowsFormsAssembly();
                    }

                    // GetManifestResourceStream returns null if no resource has this name; the
                    // glyph is then drawn.
                    Stream stream = systemWindowsFormsAssembly.GetManifestResourceStream(DataGridRowPencilBitmap);
                    // The stream is not disposed, because a Bitmap created from a stream needs
                    // that stream open for the bitmap's lifetime.
                    dataGridRowPencil = stream != null ? new Bitmap(stream) : DrawGlyph("\u270E");
                }

                return dataGridRowPencil;
            }
        }

        public static Bitmap DataGridRowError
        {
            get
            {
                if (dataGridRowError == null)
                {
                    if (systemWindowsFormsAssembly == null)
                    {
                        systemWindowsFormsAssembly = GetSystemWindowsFormsAssembly();
                    }
                    Stream stream = systemWindowsFormsAssembly.GetManifestResourceStream(DataGridRowErrorBitmap);
                    // Same load-or-draw pattern as DataGridRowPencil, with its own resource name
                    // and glyph.
                    dataGridRowError = stream != null ? new Bitmap(stream) : DrawGlyph("!");
                }

                return dataGridRowError;
            }
        }

        public static Bitmap DataGridRowRight
        {
            get
            {
                if (dataGridRowRight == null)
                {
                    if (systemWindowsFormsAssembly == null)
                    {
                        systemWindowsFormsAssembly = GetSystemWindowsFormsAssembly();
                    }
                    Stream stream = systemWindowsFormsAssembly.GetManifestResourceStream(DataGridRowRightBitmap);
                    dataGridRowRight = stream != null ? new Bitmap(stream) : DrawGlyph("\u25B6");
                }

                return dataGridRowRight;
            }
        }

        public static Bitmap DataGridRowStar
        {
            get
            {
                if (dataGridRowStar == null)
                {
                    if (systemWindowsFormsAssembly == null)
                    {
                        systemWindowsFormsAssembly = GetSystemWindowsFormsAssembly();
                    }
                    Stream stream = systemWindowsFormsAssembly.GetManifestResourceStream(DataGridRowStarBitmap);
                    dataGridRowStar = stream != null ? new Bitmap(stream) : DrawGlyph("*");
                }

                return dataGridRowStar;
            }
        }

        /// <summary>
        /// Draws a row glyph as text, for a System.Windows.Forms (Mono's) that carries no DataGrid
        /// row bitmaps.
        /// </summary>
        private static Bitmap DrawGlyph(string glyph)
        {
            // new Bitmap(16, 16) is 32bpp ARGB and starts fully transparent, so only the glyph's
            // black pixels show.
            var bitmap = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold))
            {
                // TextRenderer centers the glyph in the 16×16 cell without padding; the Graphics
                // and Font are disposed here, and the bitmap goes back to the caller for caching.
                System.Windows.Forms.TextRenderer.DrawText(graphics, glyph, font, new Rectangle(0, 0, 16, 16), Color.Black,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }
            return bitmap;
        }

        /// <summary>
        /// Returns the System.Windows.Forms assembly.
        /// </summary>
        private static Assembly GetSystemWindowsFormsAssembly()
        {
            // Returns whichever System.Windows.Forms assembly the process has loaded.
            return typeof(Form).Assembly;
        }
    }
}
