/*
 * Lets a property grid show model values in the user's units. UnitLabelConverter wraps each
 * property tagged with UnitAttribute in a UnitLabelDescriptor. The descriptor converts doubles to
 * DisplayUnits.Shown when read and back to model units when written. It also adds the unit symbol
 * to the name and formats numbers with RoundedDoubleConverter.
 */
namespace SOLLAVIK.Frame3D.Model;

using System.ComponentModel;
using System.Globalization;

/// <summary>Marks a property with the kind of quantity it holds, so the grid can convert and
/// label it in the shown units.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class UnitAttribute : Attribute
{
    public UnitKind Kind { get; }

    public UnitAttribute(UnitKind kind) => Kind = kind;
}

/// <summary>A double converter that shows values rounded to 7 significant digits.</summary>
public sealed class RoundedDoubleConverter : DoubleConverter
{
    public static readonly RoundedDoubleConverter Instance = new();

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is double d)
        {
            // Infinity and NaN bypass the G7 format and use the plain double text.
            if (double.IsInfinity(d) || double.IsNaN(d)) return d.ToString(culture);
            // G7 keeps seven significant digits, so 0.1 + 0.2 shows as 0.3 rather than its full
            // binary expansion.
            return d.ToString("G7", culture);
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

    public RoundedDoubleConverter() { }
}

/// <summary>A PropertyDescriptor wrapper: the property's field still stores the model unit,
/// while the grid shows the value converted by DisplayUnits and labelled in the shown unit.</summary>
public sealed class UnitLabelDescriptor : PropertyDescriptor
{
    private readonly PropertyDescriptor _inner;
    private readonly UnitKind _kind;

    public UnitLabelDescriptor(PropertyDescriptor inner, UnitKind kind)
        : base(inner)
    {
        _inner = inner;
        _kind = kind;
    }

    /// <summary>
    /// The symbol is read from DisplayUnits.Shown on every call, so changing the shown units
    /// relabels the grid without rebuilding descriptors.
    /// </summary>
    public override string DisplayName => _inner.DisplayName + " [" + DisplayUnits.Sym(_kind) + "]";

    // Double values get the rounded converter; other types keep the inner converter.
    public override TypeConverter Converter => _inner.PropertyType == typeof(double)
                                             ? RoundedDoubleConverter.Instance
                                             : _inner.Converter;

    public override bool CanResetValue(object component) => _inner.CanResetValue(component);
    public override Type ComponentType => _inner.ComponentType;
    public override object? GetValue(object? component)
    {
        object? v = _inner.GetValue(component);
        // Values that are not doubles are returned as stored, unconverted.
        return v is double d ? DisplayUnits.Out(d, _kind) : v;
    }
    public override bool IsReadOnly => _inner.IsReadOnly;
    public override Type PropertyType => _inner.PropertyType;
    public override void ResetValue(object component) => _inner.ResetValue(component);
    public override void SetValue(object? component, object? value)
    {
        // The edited number arrives in shown units and is converted back, so the property keeps
        // model units; with shown mm, entering 2500 stores 2.5.
        if (value is double d) value = DisplayUnits.In(d, _kind);
        _inner.SetValue(component, value);
    }
    public override bool ShouldSerializeValue(object component) => _inner.ShouldSerializeValue(component);
}

/// <summary>TypeConverter returning the SAME object's real properties but each wrapped in a
/// <see cref="UnitLabelDescriptor"/> according to its [Unit] attribute.</summary>
public sealed class UnitLabelConverter : TypeConverter
{
    public override bool GetPropertiesSupported(ITypeDescriptorContext? context) => true;

    public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext? context, object value, Attribute[]? attributes)
    {
        // Passing true skips the component's own custom type descriptor, so its reflected
        // properties are returned, filtered by attributes.
        var raw = TypeDescriptor.GetProperties(value, attributes, true);
        var wrapped = new PropertyDescriptor[raw.Count];
        // Order is kept, and properties without a UnitAttribute are passed through as they are.
        for (int i = 0; i < raw.Count; i++)
        {
            var d = raw[i];
            if (d.Attributes[typeof(UnitAttribute)] is UnitAttribute u)
                wrapped[i] = new UnitLabelDescriptor(d, u.Kind);
            else
                wrapped[i] = d;
        }
        return new PropertyDescriptorCollection(wrapped);
    }
}
