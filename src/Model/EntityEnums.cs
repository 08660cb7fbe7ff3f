/*
 * Converts enum values to and from the grid's display text. Text reads the [Description] on the
 * enum member whose name matches the value, or uses the plain name when there is none. ConvertFrom
 * accepts either the description or the name. Each sealed subclass fixes the enum type in a
 * parameterless constructor.
 */
namespace SOLLAVIK.Frame3D.Model
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Enum converter taking its texts from [Description] on the members, so a
    /// combo shows the description while the model and API still read the
    /// enum names (text parsing falls back on them).
    /// </summary>
    public class DescribedEnumConverter : EnumConverter
    {
        public DescribedEnumConverter(Type t)
            : base(t)
        {
        }

        public static string Text(object value)
        {
            // GetField finds no field for a value that is not a single named member, such as
            // combined flags or an undefined number, so the plain ToString text is used then.
            FieldInfo f = value.GetType().GetField(value.ToString());
            DescriptionAttribute d = f != null ? f.GetCustomAttribute<DescriptionAttribute>() : null;
            return d != null ? d.Description : value.ToString();
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only enum values going to string use the descriptions; every other conversion goes
            // to the base converter.
            if (destinationType == typeof(string) && value != null && value.GetType().IsEnum)
                return Text(value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string s = value as string;
            // The input is trimmed and then matched case-sensitively against each member's
            // description and name; when nothing matches, the base converter's parsing is used.
            if (s != null)
                foreach (object v in Enum.GetValues(EnumType))
                    if (Text(v) == s.Trim() || v.ToString() == s.Trim())
                        return v;
            return base.ConvertFrom(context, culture, value);
        }
    }

    public sealed class AnchorGradeConverter : DescribedEnumConverter
    {
        public AnchorGradeConverter() : base(typeof(AnchorGrade)) { }
    }

    public sealed class BaseStiffenersConverter : DescribedEnumConverter
    {
        public BaseStiffenersConverter() : base(typeof(BaseStiffeners)) { }
    }

    public sealed class WebStiffenersConverter : DescribedEnumConverter
    {
        public WebStiffenersConverter() : base(typeof(WebStiffeners)) { }
    }

    public sealed class BaseShearConverter : DescribedEnumConverter
    {
        public BaseShearConverter() : base(typeof(BaseShear)) { }
    }
}
