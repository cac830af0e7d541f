using System.IO;
using System.Windows.Interop;
using System.Windows.Media;

namespace FenroZo.Code.DataTypes
{
    /// <summary>
    /// Supports implicit conversion between a process path and its display data
    /// </summary>
    public class Proc
    {
        /// <summary>
        /// Process location
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Process name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Process icon
        /// </summary>
        public ImageSource ProcessIcon { get; set; }

        /// <summary>
        /// ExtractAssociatedIcon needs an existing file. A path that names none throws here,
        /// including through the implicit conversion from string.
        /// </summary>
        public Proc(string Process)
        {
            Location = Process;
            Name = Path.GetFileNameWithoutExtension(Location);
            // The icon, its bitmap and the HBITMAP are released once WPF has its own copy.
            using (var Icon = System.Drawing.Icon.ExtractAssociatedIcon(Location))
            using (var Bitmap = Icon.ToBitmap())
            {
                var HBitmap = Bitmap.GetHbitmap();
                ProcessIcon = Imaging.CreateBitmapSourceFromHBitmap(
                    HBitmap,
                    System.IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(HBitmap);
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(System.IntPtr Object);

        public override string ToString()
        {
            return Location;
        }

        /// <summary>
        /// Every conversion builds a new Proc and extracts the icon again.
        /// </summary>
        public static implicit operator Proc(string Location)
        {
            return new Proc(Location);
        }

        /// <summary>
        /// A null Proc throws NullReferenceException here.
        /// </summary>
        public static implicit operator string(Proc Proc)
        {
            return Proc.Location;
        }
    }
}
