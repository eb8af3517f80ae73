/*
 * An attribute, allowed several times on a property or field, that describes one control on a
 * configuration form. The constructors chain, each adding to the one before: first the name, then
 * the control type, then the group box and order. All other settings are given as named arguments.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Puts a property on a configuration form: the control type, its label and where it stands.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class OzA_FormAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Popup { get; set; }
        public string TabPage { get; set; }
        public string GroupBox { get; set; }
        public bool GroupBoxHidden { get; set; }
        public string After { get; set; }
        /// <summary>
        /// Stays 0 unless the four-argument constructor or a named argument sets it.
        /// </summary>
        public int Order { get; set; }
        public bool HideIfEmpty { get; set; }
        public string CSSStyle { get; set; }
        /// <summary>
        /// When unset, this holds the enum's first value, Left.
        /// </summary>
        public OzA.LabelPosition LabelPosition { get; set; }
        public OzVisibility Visibility { get; set; }
        /// <summary>
        /// Stays null unless given as a named argument, since no constructor sets it.
        /// </summary>
        public object[] InitParameters { get; set; }

        public OzA_FormAttribute() { }

        public OzA_FormAttribute(string name)
        {
            Name = name;
        }

        public OzA_FormAttribute(string name, Type type) : this(name)
        {
            Type = type;
        }

        public OzA_FormAttribute(string name, Type type, string groupBox, int order) : this(name, type)
        {
            GroupBox = groupBox;
            Order = order;
        }
    }
}
