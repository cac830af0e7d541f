/*
 * Builds a menu item with the given text, an image loaded through Content.Get by name, and a click
 * handler that calls the given action.
 */
using System.Windows.Forms;
using System;

namespace FenroZo.Code.Helpers
{
    public static class MStrip
    {
        public static ToolStripMenuItem Create(string Text, string Image, Action OnClick)
        {
            ToolStripMenuItem Item = new ToolStripMenuItem();
            Item.Text = Text;
            Item.Image = Content.Get<System.Drawing.Image>(Image);
            Item.Click += (sender, e) => OnClick();
            
            return Item;
        }
    }
}
