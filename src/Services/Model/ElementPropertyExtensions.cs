/*
 * Tells whether a property value string equals the default for that property, either from a
 * property and value or from an ElementPartyState entry.
 */
using System;

namespace Ralvitra.Services.Model
{
    public static class ElementPropertyExtensions
    {
        public static bool IsDefaultValue(this ElementProperty property, string value)
        {
            // Null or empty counts as default for every property, even ones with no case below.
            if (string.IsNullOrEmpty(value)) return true;

            switch (property)
            {
                case ElementProperty.Locked:
                    // The comparison ignores case, so "False" also counts, but a value with
                    // surrounding spaces does not.
                    return string.Compare(value, "false", StringComparison.InvariantCultureIgnoreCase) == 0;
                case ElementProperty.IsVisible:
                    return string.Compare(value, "true", StringComparison.InvariantCultureIgnoreCase) == 0;
                case ElementProperty.BottomFace:
                case ElementProperty.CounterValue:
                    return string.Compare(value, "0", StringComparison.InvariantCultureIgnoreCase) == 0;
                case ElementProperty.Rotation:
                    // Only these two exact spellings count; a mix such as {"X":0,"Y":0,"Z":0.0} or
                    // one with spaces is not default.
                    return string.Compare(value, "{\"X\":0,\"Y\":0,\"Z\":0}", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                           string.Compare(value, "{\"X\":0.0,\"Y\":0.0,\"Z\":0.0}", StringComparison.InvariantCultureIgnoreCase) == 0;
                case ElementProperty.Seat:
                case ElementProperty.DeckId:
                    return string.Compare(value, "null", StringComparison.InvariantCultureIgnoreCase) == 0;
                case ElementProperty.Elements:
                    return string.Compare(value, "[]", StringComparison.InvariantCultureIgnoreCase) == 0;
            }

            // A property with no case here is default only when its value is empty.
            return false;
        }

        public static bool IsDefaultValue(this ElementPartyState elementState)
        {
            // A null entry counts as default.
            if (elementState == null) return true;
            return IsDefaultValue(elementState.Property, elementState.Value);
        }
    }
}
