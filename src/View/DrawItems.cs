/*
 * The records a DrawLayer keeps: world-space triangles, lines, markers and texts, which the
 * backends project through the camera, and screen-space lines, rectangles and texts in pixels.
 * They are plain mutable structs, so PrintPalette can recolour an entry and store it back.
 */
using System.Drawing;
using SOLLAVIK.Frame3D.Geometry;

namespace SOLLAVIK.Frame3D.View;

/// <summary>Horizontal placement of a text relative to its anchor.</summary>
public enum TextAlign { Left, Center, Right }

/// <summary>The marker symbols; Cross (a '+') is what an unknown shape draws.</summary>
public enum MarkerShape { Cross, Square, FilledSquare, Circle, Ring, FilledCircle, Triangle, Diamond, Hourglass }

/// <summary>A world-space segment.</summary>
public struct Line3
{
    public Point3D A, B;
    public Color Color;
    public float Width;
    public bool Dashed;
}

/// <summary>A filled world-space triangle.</summary>
public struct Tri3
{
    public Point3D A, B, C;
    public Color Color;
}

/// <summary>A marker of constant pixel size at a world point.</summary>
public struct Marker3
{
    public Point3D At;
    public MarkerShape Shape;
    public float SizePx;
    public Color Color;
    public float Width;
}

/// <summary>A text at a world point, shifted by Dx, Dy pixels.</summary>
public struct Text3
{
    public Point3D At;
    public float Dx, Dy;
    public string Text;
    public Color Color;
    public bool Bold;
    public TextAlign Align;
    public bool Boxed;
}

/// <summary>A segment in pixel coordinates.</summary>
public struct ScreenLine
{
    public float X1, Y1, X2, Y2;
    public Color Color;
    public float Width;
    public bool Dashed;
}

/// <summary>A rectangle in pixel coordinates; a zero-alpha fill or border is not drawn.</summary>
public struct ScreenRect
{
    public float X, Y, W, H;
    public Color Fill, Border;
}

/// <summary>A text in pixel coordinates.</summary>
public struct ScreenText
{
    public float X, Y;
    public string Text;
    public Color Color;
    public bool Bold;
    public TextAlign Align;
    public bool Boxed, Large, Medium;
}
