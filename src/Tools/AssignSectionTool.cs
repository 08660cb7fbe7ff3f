/*
 * Assigns the current section id, and optionally an element kind and design role, to each member
 * the base class passes to ApplyTo, leaving any field whose option is null unchanged. Preset lets
 * other code set these options directly, and Configure only opens the section catalogue through a
 * static hook.
 */
using System;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using SOLLAVIK.Frame3D.UI;

namespace SOLLAVIK.Frame3D.Tools
{
    /// <summary>Box-selects (or clicks) members and assigns a section from the library; optionally also sets the element kind (frame/truss) and the design role.</summary>
    public sealed class AssignSectionTool : AssignTool
    {
        /// <summary>
        /// Section id applied to members; the prompt shows "?" when the model has no section with
        /// this id.
        /// </summary>
        int _id = 1;
        LineElementKind? _kind = LineElementKind.Frame;                  // null = leave as is
        MemberRole? _role = MemberRole.Auto;                          // null = leave as is

        public AssignSectionTool(DrawingCanvas c) : base(c) { }
        public override string Name { get { return "Section"; } }

        public override string Prompt
        {
            get
            {
                Section s = C.Model.GetSection(_id);
                string what = s != null ? s.ToString() : "?";
                string kind = _kind == null ? "" : ", " + (_kind == LineElementKind.Truss ? "truss" : "frame");
                return "Assign section [" + what + kind + (_role == null ? "" : ", role " + _role.ToString().ToLowerInvariant()) + "]: click members or drag a box. Enter = choose another section. Esc = done.";
            }
        }

        /// <summary>
        /// False makes the base class pick members rather than nodes.
        /// </summary>
        protected override bool OnNodes { get { return false; } }

        protected override void ApplyTo(IModelItem item)
        {
            // The cast assumes the base class only passes members here, as OnNodes asks.
            Member m = (Member)item;
            m.SectionId = _id;
            if (_kind != null)
                m.Kind = _kind.Value;
            if (_role != null)
                m.DesignRole = _role.Value;
        }

        /// <summary>
        /// Intentionally empty: clearing is not supported here, so the section data on a member is
        /// never wiped.
        /// </summary>
        protected override void ClearOn(IModelItem item) { }

        public void Preset(int id, LineElementKind? kind, MemberRole? role)
        {
            _id = id;
            _kind = kind;
            _role = role;
        }

        /// <summary>
        /// Static hook that the host sets; while it is null, Configure does nothing at all.
        /// </summary>
        public static Action OpenSectionsForm;   // opens the Sections form for managing the catalogue

        public override bool Configure(System.Windows.Forms.IWin32Window owner, bool applyToSelection)
        {
            // No options dialog is shown and the result is always false.
            if (OpenSectionsForm != null)
                OpenSectionsForm();   // no dialog: Sections manages the library
            return false;             // click or box members to assign
        }
    }
}
