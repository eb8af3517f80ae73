/*
 * Links one SIP header part to one call property, plus a custom string used when the property is
 * CustomValue. Equals compares field and property, and compares the custom string only for
 * CustomValue mappings. GetHashCode follows the same rule, so equal mappings hash equally.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents a call header mapping setting.
    /// </summary>
    public class SIPHeaderMapping
    {
        public SIPMappingField SIPField { get; private set; }

        public CallProperty CallProperty { get; private set; }
        public string CustomValue { get; set; }

        public SIPHeaderMapping(SIPMappingField sipField, CallProperty callVariable)
            : this(sipField, callVariable, null)
        {
        }

        public SIPHeaderMapping(SIPMappingField sipField, CallProperty callVariable, string customValue)
        {
            SIPField = sipField;
            CallProperty = callVariable;
            CustomValue = customValue;
        }

        internal SIPHeaderMapping Clone()
        {
            return new SIPHeaderMapping(this.SIPField, this.CallProperty)
            {
                CustomValue = CustomValue
            };
        }

        public override bool Equals(object obj)
        {
            var mapping = obj as SIPHeaderMapping;
            
            if (mapping == null)
                return false;

            if (this.SIPField != mapping.SIPField) 
                return false;
            
            if (this.CallProperty != mapping.CallProperty)
                return false;

            // For other properties the custom string is ignored, so (From_User, CallerID, "a")
            // equals (From_User, CallerID, "b").
            if (this.CallProperty == CallProperty.CustomValue)
                if (this.CustomValue != mapping.CustomValue)
                    return false;

            return true;
        }

        public override int GetHashCode()
        {
            int customValueHash = 0;
            if (this.CallProperty == CallProperty.CustomValue)
                if (this.CustomValue != null)
                    customValueHash = this.CustomValue.GetHashCode();

            // Different pairs may sum to the same hash; Equals still tells them apart.
            return this.SIPField.GetHashCode() + this.CallProperty.GetHashCode() + customValueHash;
        }
    }
}
