/*
 * Stand-in for OpenTK 4's WinForms OpenGL control (OpenTK.GLControl, OpenTK.WinForms,
 * OpenTK.Windowing.Common). OpenTK cannot run on .NET Framework 4.8 under Mono, so this build has
 * no OpenGL: the control is a plain child control whose context can never be made current.
 * MakeCurrent throws, and DrawingCanvas.CreateSurface then takes its own fallback to its software
 * surface, where the GDI+ backend draws everything. Only the members the program calls are here.
 */
using System;
using System.Windows.Forms;
using OpenTK.Windowing.Common;

namespace OpenTK.Windowing.Common
{
    /// <summary>The graphics API a context is asked for.</summary>
    public enum ContextAPI { OpenGL }

    /// <summary>The OpenGL profile a context is asked for.</summary>
    public enum ContextProfile { Any }

    /// <summary>Context creation flags.</summary>
    [Flags]
    public enum ContextFlags { Default = 0 }
}

namespace OpenTK.GLControl
{
    /// <summary>What the control would ask the driver for; kept, never used to make a context.</summary>
    public sealed class GLControlSettings
    {
        public ContextAPI API { get; set; }
        public Version? APIVersion { get; set; }
        public ContextProfile Profile { get; set; }
        public ContextFlags Flags { get; set; }
        public int DepthBits { get; set; }
        public int NumberOfSamples { get; set; }
    }

    /// <summary>An OpenGL child control without a context: MakeCurrent and SwapBuffers fail.</summary>
    public class GLControl : Control
    {
        public GLControl(GLControlSettings settings) { }

        public void MakeCurrent() => throw NoContext();

        public void SwapBuffers() => throw NoContext();

        private static InvalidOperationException NoContext()
            => new("no OpenGL context in this build (OpenTK stand-in)");
    }
}

namespace OpenTK.WinForms
{
    // The namespace of OpenTK's WinForms control; the program imports it but uses nothing from it.
}
