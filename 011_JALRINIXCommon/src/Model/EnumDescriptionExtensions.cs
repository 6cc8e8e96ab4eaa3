/*
 * Returns the text of an enum member's DescriptionAttribute, or the member name when it has none,
 * or null when the value has no name of its own.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace JALRINIX.Common.Model
{
    public static class EnumDescriptionExtensions
    {
        public static string? GetDescription(this Enum value)
        {
            var type = value.GetType();
            // GetName yields null for a value that matches no single defined member, such as a
            // combination of flags.
            var name = Enum.GetName(type, value);
            if(name is not null)
            {
                FieldInfo field = type.GetField(name);
                if (field is not null)
                {
                    if (Attribute.GetCustomAttribute(field,
                        typeof(DescriptionAttribute)) is
                        DescriptionAttribute attr)
                    {
                        return attr.Description;
                    }
                    return name;
                }
            }
            return null;
        }
    }
}
