/*
 * Implements IDrawBackend with immediate-mode OpenGL on the current context, in pixel coordinates
 * with a depth buffer. Each layer gets its own depth range: its Dim quad is blended over the frame
 * and the depth buffer is cleared. Then come opaque triangles, translucent triangles, depth-tested
 * lines and always-on-top lines. The 2-D items of all layers are then painted by OverlayPainter
 * into one cached premultiplied bitmap, uploaded to a reused texture and blended over the whole
 * frame, with FadeOf standing in for the dims of later layers. Resize must supply the client size
 * before Draw.
 */
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK.Graphics.OpenGL;
using SOLLAVIK.Frame3D.Geometry;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SOLLAVIK.Frame3D.View;

/// <summary>
/// Hardware rasterizer: an orthographic frustum, a depth buffer, a polygon offset that
/// keeps lines in front of the faces they lie on, and everything 2-D — text, markers,
/// callout boxes, screen lines — drawn with GDI+ into a bitmap that is composited as a
/// texture on top.
/// </summary>
public sealed class GlBackend : IDrawBackend, IDisposable
{
    private int _texture;
    private Bitmap? _overlay;
    private Size _size;

    /// <summary>
    /// The size is kept until the next Draw, which clamps each side to at least 1 pixel.
    /// </summary>
    public void Resize(Size size) => _size = size;

    public void Draw(DrawList list, Camera3D cam)
    {
        int w = Math.Max(1, _size.Width), h = Math.Max(1, _size.Height);

        GL.Viewport(0, 0, w, h);
        var bg = list.Background;
        GL.ClearColor(bg.R / 255f, bg.G / 255f, bg.B / 255f, 1f);
        GL.ClearDepth(1.0);
        GL.DepthMask(true);
        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

        GL.MatrixMode(MatrixMode.Projection);
        GL.LoadIdentity();
        // Ortho with near -1 and far 1 negates z, so a vertex z of 1 ends up nearest; Vertex
        // relies on this.
        GL.Ortho(0, w, h, 0, -1, 1); // y down, pixel coordinates
        GL.MatrixMode(MatrixMode.Modelview);
        GL.LoadIdentity();

        GL.Disable(EnableCap.Lighting);
        GL.Disable(EnableCap.CullFace);
        GL.Disable(EnableCap.Texture2D);
        GL.Enable(EnableCap.Blend);
        GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
        // Lequal lets a line drawn at exactly a face's depth still pass the depth test.
        GL.DepthFunc(DepthFunction.Lequal);
        GL.Enable(EnableCap.LineSmooth);
        GL.Hint(HintTarget.LineSmoothHint, HintMode.Nicest);

        foreach (DrawLayer layer in list.Layers)
        {
            if (layer.Dim.A > 0)
            {
                GL.Disable(EnableCap.DepthTest);
                SetColor(layer.Dim);
                GL.Begin(PrimitiveType.Quads);
                GL.Vertex3(0f, 0f, 0f);
                GL.Vertex3(w, 0f, 0f);
                GL.Vertex3(w, h, 0f);
                GL.Vertex3(0f, h, 0f);
                GL.End();
            }
            // The depth mask must be on for Clear to reset depth, so each layer starts with an
            // empty depth buffer and is never hidden by earlier layers' geometry.
            GL.DepthMask(true);
            GL.Clear(ClearBufferMask.DepthBufferBit);

            GL.Enable(EnableCap.DepthTest);
            // Faces are pushed back slightly so lines lying on them stay in front.
            GL.Enable(EnableCap.PolygonOffsetFill);
            // A factor and units of 1 push filled faces slightly farther in depth; lines are not
            // offset.
            GL.PolygonOffset(1f, 1f);

            // Opaque triangles first (depth writes on); translucent ones after with
            // writes off, so glass never hides whatever lies behind the surface.
            for (int pass = 0; pass < 2; pass++)
            {
                GL.DepthMask(pass == 0);
                GL.Begin(PrimitiveType.Triangles);
                foreach (Tri3 t in layer.Triangles)
                {
                    // Pass 0 takes only fully opaque triangles, and pass 1 takes every triangle
                    // with alpha below 255.
                    if ((t.Color.A == 255) != (pass == 0)) continue;
                    ScreenPoint a = cam.Project(t.A), b = cam.Project(t.B), c = cam.Project(t.C);
                    if (!a.Visible || !b.Visible || !c.Visible) continue;
                    SetColor(t.Color);
                    Vertex(a); Vertex(b); Vertex(c);
                }
                GL.End();
            }
            // Depth writes come back on so lines record depth, and the offset is switched off
            // before any lines are drawn.
            GL.DepthMask(true);
            GL.Disable(EnableCap.PolygonOffsetFill);
            DrawLines(layer.Lines, cam, depth: true);
            // TopLines ignore depth, so they appear over all of this layer's faces.
            DrawLines(layer.TopLines, cam, depth: false);
        }

        DrawOverlay(list, cam, w, h);
        GL.Flush();
    }

    private static void DrawLines(System.Collections.Generic.List<Line3> lines, Camera3D cam, bool depth)
    {
        if (lines.Count == 0) return;
        if (depth) GL.Enable(EnableCap.DepthTest); else GL.Disable(EnableCap.DepthTest);

        float curWidth = -1; bool curDash = false, open = false;
        foreach (Line3 l in lines)
        {
            Point3D a = l.A, b = l.B;
            if (!cam.ClipSegment(ref a, ref b)) continue;
            // Width and stipple cannot change inside Begin/End, so a new batch opens only when
            // either one differs; consecutive lines sharing both stay in one Lines batch.
            if (!open || l.Width != curWidth || l.Dashed != curDash)
            {
                if (open) GL.End();
                curWidth = l.Width; curDash = l.Dashed;
                GL.LineWidth(Math.Max(1f, curWidth));
                if (curDash) { GL.Enable(EnableCap.LineStipple); GL.LineStipple(2, (short)0x3333); }
                else GL.Disable(EnableCap.LineStipple);
                GL.Begin(PrimitiveType.Lines);
                open = true;
            }
            SetColor(l.Color);
            Vertex(cam.Project(a)); Vertex(cam.Project(b));
        }
        // Closes the last batch and resets stipple and width, so later drawing starts from the
        // defaults.
        if (open) GL.End();
        GL.Disable(EnableCap.LineStipple);
        GL.LineWidth(1f);
    }

    private static void SetColor(Color c) => GL.Color4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);

    private static void Vertex(ScreenPoint p)
    {
        // 0 = nearest … 1 = farthest → GL z' in (-1 .. 1), nearer drawn on top.
        double z = Math.Clamp(p.Depth, 0.0, 1.0);
        // E.g. depth 0 gives z 1, depth 0.5 gives z 0 and depth 1 gives z -1; depths outside 0..1
        // are clamped first.
        GL.Vertex3((float)p.X, (float)p.Y, (float)(1.0 - 2.0 * z));
    }

    private void DrawOverlay(DrawList list, Camera3D cam, int w, int h)
    {
        // TopLines are not counted because GL already drew them; when no layer has a 2-D item, the
        // bitmap and texture are never touched.
        bool any = false;
        foreach (DrawLayer l in list.Layers)
            if (l.Markers.Count + l.Texts.Count + l.ScreenRects.Count + l.ScreenLines.Count + l.ScreenTexts.Count > 0)
            { any = true; break; }
        if (!any) return;

        // The bitmap is kept across frames and recreated only when the viewport size changes;
        // PArgb matches the premultiplied blend used below.
        if (_overlay is null || _overlay.Width != w || _overlay.Height != h)
        {
            _overlay?.Dispose();
            _overlay = new Bitmap(w, h, PixelFormat.Format32bppPArgb);
        }
        using (Graphics g = Graphics.FromImage(_overlay))
        {
            g.Clear(Color.Transparent);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // Each layer's overlay is faded by the dims of the layers after it, since those veils
            // were already drawn in GL before this bitmap exists.
            for (int li = 0; li < list.Layers.Count; li++)
                OverlayPainter.Draw(g, list.Layers[li], cam, OverlayPainter.FadeOf(list, li), topLines: false);
        }

        // The texture name is generated once and reused; each frame replaces its whole image.
        if (_texture == 0) _texture = GL.GenTexture();
        GL.Disable(EnableCap.DepthTest);
        GL.Enable(EnableCap.Texture2D);
        GL.BindTexture(TextureTarget.Texture2D, _texture);
        // The texture is exactly the viewport size, so nearest filtering maps one texel to one
        // pixel and keeps text sharp.
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
        GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

        // Premultiplied RGBA upload: the bytes already hold B,G,R,A.
        BitmapData data = _overlay.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
        try
        {
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 4);
            // Row length is given in pixels, taken from the bitmap stride, and is reset afterwards
            // so other uploads are not affected.
            GL.PixelStore(PixelStoreParameter.UnpackRowLength, data.Stride / 4);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, w, h, 0,
                          OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
            GL.PixelStore(PixelStoreParameter.UnpackRowLength, 0);
        }
        finally { _overlay.UnlockBits(data); }

        // Colours in the bitmap are already multiplied by alpha, so the source is added at full
        // weight.
        GL.BlendFunc(BlendingFactor.One, BlendingFactor.OneMinusSrcAlpha); // premultiplied
        // Replace makes the texel colour the output and ignores the current vertex colour.
        GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)All.Replace);
        GL.Color4(1f, 1f, 1f, 1f);
        GL.Begin(PrimitiveType.Quads);
        // Texture row 0 is the bitmap's top row, and the y-down projection puts it at the top of
        // the screen, so no flip is needed.
        GL.TexCoord2(0f, 0f); GL.Vertex3(0f, 0f, 0f);
        GL.TexCoord2(1f, 0f); GL.Vertex3(w, 0f, 0f);
        GL.TexCoord2(1f, 1f); GL.Vertex3(w, h, 0f);
        GL.TexCoord2(0f, 1f); GL.Vertex3(0f, h, 0f);
        GL.End();
        GL.Disable(EnableCap.Texture2D);
        // Restores the straight-alpha blend that Draw sets up for geometry.
        GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
    }

    /// <summary>
    /// Frees the cached bitmap; a later Draw with overlay items creates a new one.
    /// </summary>
    public void Dispose()
    {
        _overlay?.Dispose();
        _overlay = null;
    }
}
