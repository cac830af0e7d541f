using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace FenroZo.Code.UI
{
    /// <summary>
    /// Gives a borderless window the shadow that the desktop window manager draws.
    /// </summary>
    public static class DwmDropShadow
    {
        [DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        [StructLayout(LayoutKind.Sequential)]
        private struct Margins
        {
            public int Left, Right, Top, Bottom;
        }

        /// <summary>
        /// The shadow is set once the window's handle exists; where DWM is off nothing happens.
        /// </summary>
        public static void DropShadowToWindow(Window window)
        {
            window.SourceInitialized += (sender, e) =>
            {
                bool enabled;
                if (Environment.OSVersion.Version.Major < 6 || DwmIsCompositionEnabled(out enabled) != 0 || !enabled)
                {
                    return;
                }

                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                // DWMWA_NCRENDERING_POLICY = DWMNCRP_ENABLED, so the frame and its shadow are drawn.
                int policy = 2;
                DwmSetWindowAttribute(hwnd, 2, ref policy, 4);
                Margins margins = new Margins { Left = 1, Right = 1, Top = 1, Bottom = 1 };
                DwmExtendFrameIntoClientArea(hwnd, ref margins);
            };
        }
    }
}
