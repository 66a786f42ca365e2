using System;
using System.ComponentModel;

namespace UiPath.Integration.OfficeExtensions.Utils;

public static class EnumExtensions
{
    /// <summary>
    /// Falls back to the enum name when the member has no DescriptionAttribute, such as a combined
    /// flags value.
    /// </summary>
    public static string GetDescription(this Enum enumValue)
    {
        // fi is null when ToString gives no single member name, e.g. an undefined numeric value;
        // attributes is then null too and the name is returned.
        var fi = enumValue.GetType().GetField(enumValue.ToString());
        var attributes = (DescriptionAttribute[])fi?.GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attributes != null && attributes.Length > 0 ? attributes[0].Description : enumValue.ToString();
    }
}
