/*
 * An attribute, allowed several times on a property or field, that describes one entry of an
 * item's details table: its name, control type, section, label and order.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Shows a property in an item's details table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class OzA_Details_ControlTableAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public string Section { get; set; }
        public string Label { get; set; }
        public int Order { get; set; }

        public OzA_Details_ControlTableAttribute() { }

        /// <summary>
        /// Label and Order stay unset (null and 0) with this constructor; they can be given as
        /// named arguments.
        /// </summary>
        public OzA_Details_ControlTableAttribute(string name, Type type, string section)
        {
            Name = name;
            Type = type;
            Section = section;
        }
    }
}
