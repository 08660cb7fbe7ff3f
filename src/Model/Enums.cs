/*
 * Property-grid type converters, each handing its enum type to DescribedEnumConverter so the grid
 * can list and show that enum's choices. BoltGradeConverter also narrows the drop-down of bolt
 * grades to the steel design code of the connection being edited.
 */
using System.Collections;
using System.ComponentModel;

namespace SOLLAVIK.Frame3D.Model;

/// <summary>
/// Adds nothing to the base; the enum type passed in is all that changes.
/// </summary>
public sealed class ShearConnectionTypeConverter() : DescribedEnumConverter(typeof(ShearConnectionType));

/// <inheritdoc cref="RibSides"/>
public sealed class RibSidesConverter() : DescribedEnumConverter(typeof(RibSides));

/// <inheritdoc cref="BoltGrade"/>
public sealed class BoltGradeConverter() : DescribedEnumConverter(typeof(BoltGrade))
{
    /// <summary>
    /// Tells the grid that a fixed list of values exists, so it shows a drop-down.
    /// </summary>
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
    /// <summary>
    /// Exclusive, so the user can only pick from the list and cannot type another grade.
    /// </summary>
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

    /// <summary>
    /// Builds the list each time the drop-down opens, so a change to the connection's Code shows at
    /// once.
    /// </summary>
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        // When several objects are selected the grid passes an object array, and the first one
        // decides the code. A null context gives null here.
        var value = context?.Instance is object[] { Length: > 0 } boxed ? boxed[0] : context?.Instance;
        // Only beam and brace connections carry a code; any other object, or none, passes a null
        // code.
        SteelDesignCode? code = value switch
        {
            BeamConnection beam => beam.Code,
            BraceConnection brace => brace.Code,
            _ => null,
        };
        // The result of BoltGrades.ForCode is cast to ICollection and wrapped as is, so its order
        // is the drop-down's order.
        return new StandardValuesCollection((ICollection)BoltGrades.ForCode(code));
    }
}

/// <inheritdoc cref="AngleFastening"/>
public sealed class AngleSideConverter() : DescribedEnumConverter(typeof(AngleFastening));

/// <inheritdoc cref="WeldKind"/>
public sealed class WeldKindConverter() : DescribedEnumConverter(typeof(WeldKind));

/// <inheritdoc cref="AngleCount"/>
public sealed class AngleCountConverter() : DescribedEnumConverter(typeof(AngleCount));

/// <inheritdoc cref="SlipStructure"/>
public sealed class SlipStructureConverter() : DescribedEnumConverter(typeof(SlipStructure));
