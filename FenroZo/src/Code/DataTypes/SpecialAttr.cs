/*
 * Attribute holding a name and an icon string, both set by the constructor and settable
 * afterwards.
 */
using System;

namespace FenroZo.Code.DataTypes
{
    public class SpecialAttr : Attribute
    {
        public string Name { get; set; }

        public string Icon { get; set; }

        public SpecialAttr(string Name, string Icon)
        {
            this.Name = Name;
            this.Icon = Icon;
        }
    }
}
