/*
 * Stand-in for OpenTK 4's OpenGL bindings (OpenTK.Graphics.OpenGL): the GL entry points and enums
 * that GlBackend calls. There is no OpenGL in this build (see GLControl.cs): the control never gets
 * a context, so GlBackend is never reached, and every call here throws as a call without a current
 * context would fail.
 */
using System;

namespace OpenTK.Graphics.OpenGL
{
    /// <summary>
    /// These flag values are not OpenGL's: GL_DEPTH_BUFFER_BIT is 0x100 and GL_COLOR_BUFFER_BIT is
    /// 0x4000 in the real bindings. In this stub nothing passes them to a driver.
    /// </summary>
    [Flags] public enum ClearBufferMask { DepthBufferBit = 1, ColorBufferBit = 2 }
    public enum MatrixMode { Modelview, Projection }
    public enum EnableCap { Lighting, CullFace, Texture2D, Blend, DepthTest, LineSmooth, LineStipple, PolygonOffsetFill }
    public enum BlendingFactor { One, SrcAlpha, OneMinusSrcAlpha }
    public enum DepthFunction { Lequal }
    public enum HintTarget { LineSmoothHint }
    public enum HintMode { Nicest }
    public enum PrimitiveType { Lines, Triangles, Quads }
    public enum TextureTarget { Texture2D }
    public enum TextureParameterName { TextureMinFilter, TextureMagFilter, TextureWrapS, TextureWrapT }
    public enum TextureMinFilter { Nearest }
    public enum TextureMagFilter { Nearest }
    public enum TextureWrapMode { ClampToEdge }
    public enum PixelStoreParameter { UnpackAlignment, UnpackRowLength }
    public enum PixelInternalFormat { Rgba }
    public enum PixelFormat { Bgra }
    public enum PixelType { UnsignedByte }
    public enum TextureEnvTarget { TextureEnv }
    public enum TextureEnvParameter { TextureEnvMode }
    public enum All { Replace }

    /// <summary>The GL calls; each one fails, as no context can be current here.</summary>
    public static class GL
    {
        /// <summary>
        /// Every GL method below throws this InvalidOperationException and ignores its arguments.
        /// OpenTK's GL methods call the driver's entry points instead. Methods with results, such
        /// as GenTexture, never return a value here.
        /// </summary>
        private static Exception NoContext() => new InvalidOperationException("no current OpenGL context (OpenTK stand-in)");

        public static void Viewport(int x, int y, int width, int height) => throw NoContext();
        public static void ClearColor(float r, float g, float b, float a) => throw NoContext();
        public static void ClearDepth(double depth) => throw NoContext();
        public static void DepthMask(bool flag) => throw NoContext();
        public static void Clear(ClearBufferMask mask) => throw NoContext();
        public static void MatrixMode(MatrixMode mode) => throw NoContext();
        public static void LoadIdentity() => throw NoContext();
        public static void Ortho(double left, double right, double bottom, double top, double near, double far) => throw NoContext();
        public static void Enable(EnableCap cap) => throw NoContext();
        public static void Disable(EnableCap cap) => throw NoContext();
        public static void BlendFunc(BlendingFactor src, BlendingFactor dst) => throw NoContext();
        public static void DepthFunc(DepthFunction func) => throw NoContext();
        public static void Hint(HintTarget target, HintMode mode) => throw NoContext();
        public static void PolygonOffset(float factor, float units) => throw NoContext();
        public static void LineWidth(float width) => throw NoContext();
        public static void LineStipple(int factor, short pattern) => throw NoContext();
        public static void Begin(PrimitiveType mode) => throw NoContext();
        public static void End() => throw NoContext();
        public static void Color4(float r, float g, float b, float a) => throw NoContext();
        public static void Vertex3(float x, float y, float z) => throw NoContext();
        public static void TexCoord2(float s, float t) => throw NoContext();
        public static int GenTexture() => throw NoContext();
        public static void BindTexture(TextureTarget target, int texture) => throw NoContext();
        public static void TexParameter(TextureTarget target, TextureParameterName name, int value) => throw NoContext();
        public static void TexEnv(TextureEnvTarget target, TextureEnvParameter name, int value) => throw NoContext();
        public static void PixelStore(PixelStoreParameter name, int value) => throw NoContext();
        public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height,
                                      int border, PixelFormat format, PixelType type, IntPtr pixels) => throw NoContext();
        public static void Flush() => throw NoContext();
    }
}
