/*
 * Attribute that keeps the one string passed to its constructor in Type.
 */
#region

using System;

#endregion

namespace FenroZo.Code.DataTypes
{
    public class StringAttribute : Attribute
    {
        public string Type { get; set; }

        public StringAttribute(string Attribute)
        {
            Type = Attribute;
        }
    }
}
