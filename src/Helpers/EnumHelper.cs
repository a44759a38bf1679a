using System.ComponentModel;

namespace SymeRio.Helpers;

public static class EnumHelper
{
    /// <summary>
    /// The value's [Description], or its name when it has none.
    /// </summary>
    public static string GetEnumDescription(Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
        return attribute?.Description ?? value.ToString();
    }
}
