/*
 * Edits one section of a cloned section list and returns the edited copy. Edit clones every
 * section; the private constructor resolves taper references among those clones and clones the
 * chosen one again into _draft, which is the only object the controls write into. LoadCurrent
 * fills the fixed controls and calls LoadDims, which rebuilds the dimension table for the current
 * shape with handlers bound to that section; both end with ApplyLock and RefreshPreview, which
 * redraws the picture and the property listing. Every handler returns early while _loading is
 * true, so filling controls from code never writes back. Lengths are stored in model units and
 * shown divided by UnitFactor raised to the field's power.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Sections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Design;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
 /// <summary>Create or edit a section: shape, material, dimensions, a drawing and the computed properties.</summary>
 public partial class SectionEditForm:Form
 {
  /// <summary>Dimension units offered in the form (name, millimetres per unit).</summary>
  private static readonly InputUnit[] Units={new InputUnit("mm",1),new InputUnit("cm",10),new InputUnit("m",1000),new InputUnit("in",25.4),new InputUnit("ft",304.8)};
  /// <summary>
  /// A value of -1 means no unit has been chosen yet; the parameterless constructor then picks a
  /// default, and every later change of the combo overwrites it.
  /// </summary>
  internal static int LastUnit=-1;   // session memory: the unit chosen for a section is usually the one used for every section
  /// <summary>
  /// Clamps the index into the array, so -1 (no selection) gives mm and a too-large index gives ft.
  /// The result is the number of model lengths per chosen unit: for a metre model (LengthToMm 1000)
  /// with cm chosen (10 mm) it is 0.01, so a stored 0.3 is shown as 30.
  /// </summary>
  internal static double UnitFactorOf(int i)=>Units[Math.Max(0,Math.Min(Units.Length-1,i))].Mm/SOLLAVIK.Frame3D.Model.DisplayUnits.Model.LengthToMm;
  internal static string UnitNameOf(int i)=>Units[Math.Max(0,Math.Min(Units.Length-1,i))].Name;
  /// <summary>
  /// Read at the moment of use, so text shown and text parsed both follow whatever unit is selected
  /// when the box is built or edited.
  /// </summary>
  private double UnitFactor=>UnitFactorOf(unitsCombo.SelectedIndex);
  private string UnitName=>UnitNameOf(unitsCombo.SelectedIndex);
  /// <summary>
  /// Index-aligned with CfPrefix, with the type combo's items and with the 0..3 values returned by
  /// CfType.
  /// </summary>
  private static readonly string[] CfTypes={"Plain C","Lipped C","Z, 90° lips","Z, 45° lips"};
  private static readonly string[] CfPrefix={"CF C","CF LC","CF Z90","CF Z45"};
  // compact dimension text in mm for names
  private static string jj(double v,double k)=>(v*k).ToString("0.##",System.Globalization.CultureInfo.InvariantCulture);
  /// <summary>
  /// Tag value that makes ApplyLock skip a control, so these inputs stay editable on a library
  /// section.
  /// </summary>
  private const string ArrangementTag="arrangement";
  /// <summary>
  /// Position of the edited section in _items; Saved is null when it lies outside the list.
  /// </summary>
  private readonly int _index;
  /// <summary>
  /// True while code fills controls. Nested fills save and restore the previous value instead of
  /// clearing it, so an outer load stays guarded.
  /// </summary>
  private bool _loading;
  /// <summary>
  /// Recreated by every AddConcrete call when LoadDims rebuilds the table; UpdateConcreteFields
  /// checks them for null and disposal.
  /// </summary>
  private TextBox _coverBox;
  private TextBox _rhoBox;
  /// <summary>
  /// The list entry as opened, not the draft; the library lock is decided from it, so the lock does
  /// not change when the draft changes shape.
  /// </summary>
  private SOLLAVIK.Frame3D.Sections.Section Saved=>(_index>=0 && _index<_items.Count)?_items[_index]:null;
  /// <summary>
  /// A section counts as library when it has a table that is not marked Custom and it is not
  /// tapered.
  /// </summary>
  private SOLLAVIK.Frame3D.Sections.Section Current=>_draft; private static bool IsLibrary(SOLLAVIK.Frame3D.Sections.Section s)=>s!=null && s.Table!=null && !s.Table.Custom && !s.IsTapered;
  /// <summary>
  /// Built anew on every access from the shape panel's children, in the order they were added.
  /// </summary>
  private System.Collections.Generic.List<System.Windows.Forms.RadioButton> ShapeButtons { get { var l=new System.Collections.Generic.List<System.Windows.Forms.RadioButton>(); foreach(System.Windows.Forms.Control c in shapeFlow.Controls)if(c is System.Windows.Forms.RadioButton r)l.Add(r); return l; } }
  private readonly List<SOLLAVIK.Frame3D.Sections.Section> _items=new List<SOLLAVIK.Frame3D.Sections.Section>();
  private readonly List<SOLLAVIK.Frame3D.Materials.Material> _materials=new List<SOLLAVIK.Frame3D.Materials.Material>();
  /// <summary>Section being edited (a private copy: Cancel leaves the original untouched).</summary>
  private SOLLAVIK.Frame3D.Sections.Section _draft;

  /// <summary>Opens the dialog for section <paramref name="index"/> of <paramref name="all"/>; returns the edited copy, or null when cancelled.</summary>
  public static SOLLAVIK.Frame3D.Sections.Section Edit(System.Windows.Forms.IWin32Window owner,System.Collections.Generic.IList<SOLLAVIK.Frame3D.Sections.Section> all,int index,System.Collections.Generic.IEnumerable<SOLLAVIK.Frame3D.Materials.Material> materials,bool isNew)
  {
   // Cloning every section keeps the caller's list untouched by edits and by taper resolution done
   // inside the dialog.
   var items=new System.Collections.Generic.List<SOLLAVIK.Frame3D.Sections.Section>();foreach(var s in all)items.Add(s.Clone());
   // The materials are copied into a list whose order is the order of the material combo.
   using(var f=new SectionEditForm(items,index,new System.Collections.Generic.List<SOLLAVIK.Frame3D.Materials.Material>(materials),isNew))
   {
    // Any result other than OK, including closing the window, gives null; OK is set only by
    // OkButton_Click after the property check.
    if(f.ShowDialog(owner)!=System.Windows.Forms.DialogResult.OK)return null;
    return f._draft;
   }
  }

  /// <summary>
  /// Also the constructor the designer uses; it never sets _draft, so Current stays null here and
  /// handlers that test it do nothing.
  /// </summary>
  public SectionEditForm()
  {
   InitializeComponent();
   FormHelp.Attach(this,noteLabel,false);
   // shape icons: same drawings as the preview
   foreach(var rb in ShapeButtons){var tag=rb.Tag as string;SOLLAVIK.Frame3D.Sections.SectionShape shape;if(tag!=null&&Enum.TryParse(tag,out shape))rb.Image=ShapeIcon(shape);}
   // Set after the loop, so these two buttons end with their own drawings.
   rbTapered.Image=TaperIcon();rbColdFormed.Image=ColdFormedIcon();
   var unit=SOLLAVIK.Frame3D.Model.DisplayUnits.Shown.Length;
   // Index 3 is "in" and 0 is "mm" in Units; the choice is made once per session.
   if(LastUnit<0)LastUnit=(SOLLAVIK.Frame3D.Model.DisplayUnits.Shown.IsUS||unit==SOLLAVIK.Frame3D.Model.LengthUnit.inch||unit==SOLLAVIK.Frame3D.Model.LengthUnit.ft)?3:0;   // US model: sections usually in inches
   // Setting the index raises UnitsCombo_SelectedIndexChanged; with no draft yet, LoadDims and
   // RefreshPreview return at their null check.
   unitsCombo.SelectedIndex=LastUnit;
  }

  /// <summary>
  /// Chains to the parameterless constructor so the controls and the unit exist before the section
  /// is loaded.
  /// </summary>
  private SectionEditForm(List<SOLLAVIK.Frame3D.Sections.Section> items,int index,List<SOLLAVIK.Frame3D.Materials.Material> materials,bool isNew):this()
  {
   _items=items;
   _index=index;
   _materials=materials;
   // Items are added in list order, so a combo index is also an index into _materials, which
   // MaterialCombo_SelectedIndexChanged and MaterialIndex rely on.
   foreach(var m in materials)materialCombo.Items.Add(m.ToString());
   // tapered sections look up their start and end sections by id
   foreach(var s in _items)s.ResolveTaper(_items);
   // index must point into the list, since Saved is null otherwise. The draft is a second clone,
   // so the entry in _items keeps its values while the taper candidates read them.
   _draft=Saved.Clone();
   // The fresh clone needs its own taper ends resolved against the same list.
   _draft.ResolveTaper(_items);
   Text=isNew?"New section":"Section – "+_draft.Name;
   // Replaces the default note for a library section; ApplyLock later makes its name, shape
   // buttons and dimensions read-only.
   if(IsLibrary(Saved))noteLabel.Text="Library section: its published properties are kept (only the material, the arrangement and the bend radius can change). Duplicate it in the list to make your own editable copy.";
   // Fills every control from the draft now that items, index and materials are set.
   LoadCurrent();
  }

  private void OkButton_Click(object sender,EventArgs e)
  {
   // Without a draft there is nothing to hand back, so the dialog stays open.
   if(_draft==null)return;
   // a section whose properties cannot be computed is not accepted
   string error=_draft.Properties.Error;
   if(error!=null)
   {
    // The dialog stays open so the user can change the dimensions.
    MessageBox.Show(this,_draft.Name+": "+error,"Section",MessageBoxButtons.OK,MessageBoxIcon.Warning);
    return;
   }
   // Setting DialogResult closes the modal dialog and makes Edit return _draft.
   DialogResult=DialogResult.OK;
  }

  private void SetDirty(bool dirty) { }

  private void NameBox_TextChanged(object sender,EventArgs e)
  {
   // LoadCurrent and the automatic renames for cold-formed and built-up sections set the text
   // under _loading, so they do not come back here.
   if(_loading||Current==null)return;
   Current.Name=nameBox.Text;
   Text="Section – "+nameBox.Text;
   SetDirty(true);
  }

  private void MaterialCombo_SelectedIndexChanged(object sender,EventArgs e)
  {
   // Index -1 (the draft's material is not in the list) is ignored.
   if(_loading||Current==null||materialCombo.SelectedIndex<0)return;
   Current.MaterialId=_materials[materialCombo.SelectedIndex].Id;
   // The cover and ratio boxes depend on whether the new material is concrete.
   UpdateConcreteFields();
   SetDirty(true);
  }

  /// <summary>
  /// Linear search; null when no material has the id, which the concrete fields then receive.
  /// </summary>
  private Material MaterialById(int id)
  {
   foreach(var m in _materials)if(m.Id==id)return m;
   return null;
  }

  /// <summary>
  /// -1 when not found; assigning -1 to SelectedIndex leaves the combo with no selection.
  /// </summary>
  private int MaterialIndex(int id)
  {
   for(int i=0;i<_materials.Count;i++)if(_materials[i].Id==id)return i;
   return -1;
  }

  // ------------------------------------------------------------------ shape & dimension inputs

  private static int IndexById(System.Collections.Generic.List<SOLLAVIK.Frame3D.Sections.Section> list,int id){for(int i=0;i<list.Count;i++)if(list[i].Id==id)return i;return -1;}

  /// <summary>
  /// Raised both for the button being checked and the one being cleared, so both are restyled; only
  /// the checked one changes the section, and never during loading.
  /// </summary>
  private void ShapeRadio_CheckedChanged(object sender,EventArgs e)
  {
   var rb=sender as RadioButton;if(rb==null)return;
   rb.BackColor=rb.Checked?Color.FromArgb(200,222,250):SystemColors.Control;
   // A new Font object is created on every toggle.
   rb.Font=new Font(rb.Font,rb.Checked?FontStyle.Bold:FontStyle.Regular);
   if(!rb.Checked||_loading)return;
   // Tapered and cold-formed have their own paths; any other button needs a Tag that parses as a
   // SectionShape.
   if(rb==rbTapered){MakeTapered();}else if(rb==rbColdFormed){MakeColdFormed();}else if(rb.Tag is string t&&Enum.TryParse<SOLLAVIK.Frame3D.Sections.SectionShape>(t,out var shape)){ChangeShape(shape);}
  }

  /// <summary>
  /// Not guarded by _loading: each dimension box keeps the scale of the unit it was built with, so
  /// a unit change must always rebuild the table.
  /// </summary>
  private void UnitsCombo_SelectedIndexChanged(object sender,EventArgs e)
  {
   if(unitsCombo.SelectedIndex>=0)LastUnit=unitsCombo.SelectedIndex;
   LoadDims();
   RefreshPreview();
  }

  private void AxisRadio_CheckedChanged(object sender,EventArgs e)
  {
   // The axis radios are hidden by LoadCurrent and ShowTaperUi; checking one only redraws.
   if(_loading||Current==null)return;
   RefreshPreview();
  }

  // ------------------------------------------------------------------ current section

  private void LoadCurrent()
  {
   // Order matters: fixed controls under _loading, then LoadDims (which sets and clears _loading
   // itself), then the lock and the redraw.
   var s=Current;if(s==null)return;
   _loading=true;
   nameBox.Text=s.Name;
   materialCombo.SelectedIndex=MaterialIndex(s.MaterialId);
   // A cold-formed section is recognised through ColdFormedGeometry, not through its Shape, so its
   // button tag is chosen separately.
   string tag=SOLLAVIK.Frame3D.Design.ColdFormedGeometry.IsColdFormed(s)?"ColdFormed":s.Shape.ToString();
   // Checking a button raises ShapeRadio_CheckedChanged, which restyles it but returns before
   // changing the shape because _loading is true.
   foreach(var rb in ShapeButtons)rb.Checked=s.IsTapered?rb==rbTapered:(rb.Tag as string)==tag;
   ShowTaperUi(s.IsTapered);
   // A tapered section takes its material from its ends; Taper_Changed shows the resolved one.
   materialCombo.Enabled=!s.IsTapered;
   if(s.IsTapered)FillTaperCombos(s);
   // The bending-axis choice is hidden for every section.
   axisHeader.Visible=axisPanel.Visible=false;
   _loading=false;
   LoadDims();
   // Sets the read-only state from Saved after the controls are filled.
   ApplyLock();
   RefreshPreview();
  }

  /// <summary>Sections that can serve as the taper ends.</summary>
  private System.Collections.Generic.List<SOLLAVIK.Frame3D.Sections.Section> TaperCandidates(SOLLAVIK.Frame3D.Sections.Section cur)
  {var l=new System.Collections.Generic.List<SOLLAVIK.Frame3D.Sections.Section>();foreach(var s in _items)if(s!=cur&&(cur==null||s.Id!=cur.Id)&&!s.IsTapered)l.Add(s);return l;}
  /// <summary>
  /// A tapered section has no dimensions of its own, so the unit row and the dimension table give
  /// way to the taper panel.
  /// </summary>
  private void ShowTaperUi(bool tapered)
  {taperPanel.Visible=tapered;unitRow.Visible=dimsHeader.Visible=dimsTable.Visible=!tapered;axisHeader.Visible=axisPanel.Visible=false;}
  private void FillTaperCombos(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // Saving the old flag keeps a caller that is already loading guarded after this returns. The
   // candidate list is built by the same filter as in Taper_Changed, so combo indices map to the
   // same sections.
   bool l=_loading;_loading=true;var cand=TaperCandidates(s);
   foreach(var c in new System.Windows.Forms.ComboBox[]{cboTaperStart,cboTaperEnd}){c.Items.Clear();foreach(var x in cand)c.Items.Add(x.ToString());}
   // IndexById gives -1 when the stored id is not a candidate, and the combo then shows no
   // selection.
   cboTaperStart.SelectedIndex=IndexById(cand,SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperStartId);
   cboTaperEnd.SelectedIndex=IndexById(cand,SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperEndId);
   // The enum value is used as the item index, so TaperLaw must stay in the order Linear,
   // Parabolic, Cubic of the combo items.
   cboTaperLaw.SelectedIndex=(int)SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperLaw;
   // The law is only offered when TaperByDimensions is false; its label ties it to ends of
   // different shapes.
   cboTaperLaw.Enabled=!SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperByDimensions;
   _loading=l;
  }

  /// <summary>Another tapered section whose start or end is this one.</summary>
  private SOLLAVIK.Frame3D.Sections.Section TaperUserOf(SOLLAVIK.Frame3D.Sections.Section s)
  {foreach(var o in _items) if(o.IsTapered&&o.Id!=s.Id&&(SOLLAVIK.Frame3D.Sections.TaperedSection.Of(o).TaperStartId==s.Id||SOLLAVIK.Frame3D.Sections.TaperedSection.Of(o).TaperEndId==s.Id)) return o;return null;}

  private void MakeTapered()
  {
   // Guard order: first the section must not be an end of another tapered section, then candidates
   // must exist.
   var s=Current;if(s==null)return;
   // a section that is an end of another tapered section cannot be tapered itself
   if(TaperUserOf(s)!=null)
   {MessageBox.Show(this,"'"+s.Name+"' is an end of another tapered section, so it cannot be tapered itself.","Sections");LoadCurrent();return;}
   var cand=TaperCandidates(s);
   // After either refusal LoadCurrent re-checks the button of the unchanged draft, undoing the
   // click on Tapered.
   if(cand.Count==0)
   {MessageBox.Show(this,"Define the start and end sections first (e.g. add them from the section library), then make the tapered section.","Sections");LoadCurrent();return;}
   // Id, name, material and concrete values carry over; the ends default to the first two
   // candidates, or the same one twice when there is only one. Candidates A, B, C give A to B; a
   // single candidate A gives A to A.
   var t=new SOLLAVIK.Frame3D.Sections.TaperedSection{
    Id=s.Id,Name=s.Name,MaterialId=s.MaterialId,
    CoverMm=s.CoverMm,RhoColumnPct=s.RhoColumnPct,
    TaperStartId=cand[0].Id,TaperEndId=(cand.Count>1?cand[1]:cand[0]).Id};
   // Ends are resolved right away, so TaperStart and TaperEnd are available for the preview and
   // the listing.
   t.ResolveTaper(_items);
   // Default or empty names are replaced by "Tapered".
   if(t.Name=="New section"||t.Name=="")t.Name="Tapered";
   // Only the draft is replaced; the entry in _items is untouched until the caller stores the
   // result.
   _draft=t;
   LoadCurrent();SetDirty(true);
  }

  private void Taper_Changed(object sender,EventArgs e)
  {
   // Only acts on a tapered draft and not while FillTaperCombos fills the combos.
   var t=Current as SOLLAVIK.Frame3D.Sections.TaperedSection;if(_loading||t==null||!t.IsTapered)return;
   // Rebuilt by the same filter as in FillTaperCombos, so the selected indices map to the same
   // sections.
   var cand=TaperCandidates(t);
   if(cboTaperStart.SelectedIndex>=0)t.TaperStartId=cand[cboTaperStart.SelectedIndex].Id;
   if(cboTaperEnd.SelectedIndex>=0)t.TaperEndId=cand[cboTaperEnd.SelectedIndex].Id;
   if(cboTaperLaw.SelectedIndex>=0)t.TaperLaw=(SOLLAVIK.Frame3D.Sections.TaperLaw)cboTaperLaw.SelectedIndex;
   t.ResolveTaper(_items);           // material resets to the start section's if it differs
   // The material combo is set under the guard so MaterialCombo_SelectedIndexChanged does not
   // write it back.
   bool l=_loading;_loading=true;materialCombo.SelectedIndex=MaterialIndex(t.MaterialId);_loading=l;
   // Re-evaluated because the new ends may or may not share a shape.
   cboTaperLaw.Enabled=!SOLLAVIK.Frame3D.Sections.TaperedSection.Of(t).TaperByDimensions;
   SetDirty(true);RefreshPreview();
  }

  private static Bitmap TaperIcon()
  {
   // 44×34 like the other shape icons.
   var bmp=new Bitmap(44,34);using(var g=Graphics.FromImage(bmp)){g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    using(var fill=new SolidBrush(Color.FromArgb(90,140,210)))using(var pen=new Pen(Color.FromArgb(30,70,140),1.2f))
    {
     // A trapezoid narrowing from left to right, filled and outlined.
     var trap=new[]{new PointF(3,4),new PointF(41,11),new PointF(41,23),new PointF(3,30)};
     g.FillPolygon(fill,trap);g.DrawPolygon(pen,trap);
     // Two inner lines follow the sloped edges.
     using(var grid=new Pen(Color.FromArgb(30,70,140),1f)){g.DrawLine(grid,3,8,41,13.5f);g.DrawLine(grid,3,26,41,20.5f);}
    }
   }
   return bmp;
  }

  /// <summary>Switches to <paramref name="shape"/> and rebuilds the dimension boxes for it.</summary>
  private void ChangeShape(SectionShape shape)
  {
   // A tapered draft is first replaced by a single section, after which the ordinary shape change
   // may still run.
   var s=Current;if(s==null)return;
   if(s is TaperedSection ts)
   {
    // a tapered section becomes a single section, starting from its start section
    var isStart=ts.TaperStart;var n=isStart!=null?isStart.Clone():SOLLAVIK.Frame3D.Sections.Section.Create(shape);
    // Keeps id and name; clearing Table and FileValues means IsLibrary is false for the new
    // section even when its start was a library section.
    n.Id=s.Id;n.Name=s.Name;n.Table=null;n.FileValues=null;
    n.CoverMm=s.CoverMm;n.RhoColumnPct=s.RhoColumnPct;
    n.RootRadius=s.RootRadius;n.Arrangement=s.Arrangement;n.Gap=s.Gap;n.ShortLegsBackToBack=s.ShortLegsBackToBack;
    // When the start section already has the requested shape, the switch is complete; otherwise
    // the code falls through and converts it.
    _draft=s=n;LoadCurrent();SetDirty(true);if(s.Shape==shape)return;
   }
  // The same shape is a no-op, except General on a cold-formed section: then ConvertTo runs, so
  // choosing General leaves the cold-formed form.
  if(s.Shape==shape && !(shape==SOLLAVIK.Frame3D.Sections.SectionShape.General && SOLLAVIK.Frame3D.Design.ColdFormedGeometry.IsColdFormed(s)))return;
  // ConvertTo returns the section that becomes the new draft.
  _draft=s=s.ConvertTo(shape);
  // When the new shape cannot have the current arrangement, it falls back to Single and BaseName
  // strips the built-up part of the name.
  if(!s.Allows(s.Arrangement)){s.Arrangement=SOLLAVIK.Frame3D.Sections.SectionArrangement.Single;
  s.Name=SOLLAVIK.Frame3D.Sections.Section.BaseName(s.Name);}
  // The shape buttons already show the new shape, so only the dimensions and the drawing are
  // rebuilt.
  SetDirty(true);LoadDims();RefreshPreview();
 }

  private void LoadDims()
  {
   var s=Current;if(s==null)return;
   // The new boxes get their text under the guard so no handler writes back during the rebuild.
   _loading=true;
   dimsTable.SuspendLayout();
   // Clearing drops the old boxes with the handlers that were bound to the previous section
   // object.
   dimsTable.Controls.Clear();
   dimsTable.RowStyles.Clear();
   // A user-defined cold-formed section gets none of the standard fields; AddColdFormedDims builds
   // its rows instead.
   bool cold=SOLLAVIK.Frame3D.Design.ColdFormedGeometry.IsCustom(s);
   // a user-defined cold-formed section gets its own dimension boxes
   var fields=cold?(System.Collections.Generic.IReadOnlyList<SectionField>)new List<SectionField>():SOLLAVIK.Frame3D.Sections.Section.Create(s.Shape).InputFields;
   // Each helper below adds its own rows to this count.
   dimsTable.RowCount=fields.Count;
   if(cold){AddColdFormedDims(s);}
   foreach(var f in fields)
   {
    // Type the dimensions in the active unit, e.g. m¹=length, m²=area, m⁴=inertia
    double fac=Math.Pow(UnitFactor,f.Power);   // dividing a model-unit value converts it into this unit
    // Example: metre model, cm chosen, area field of power 2: fac = 0.01² = 1e-4, so a stored
    // 0.003 is shown as 30.
    var tb=new TextBox();tb.Text=(f.Get(s)/fac).ToString("G6",CultureInfo.CurrentCulture);tb.Width=100;
    // Field, scale and section travel in the Tag; DimensionBox_TextChanged reads them, so the box
    // keeps writing to the section it was built for.
    tb.Tag=new DimensionInput{Field=f,Scale=fac,Section=s};dimTips.SetToolTip(tb,f.Help);tb.TextChanged+=DimensionBox_TextChanged;
    // Three cells per row: label with symbol, box, and unit name with the power as a superscript.
    dimsTable.Controls.Add(MakeLabel(f.Label+"  "+f.Symbol));dimsTable.Controls.Add(tb);dimsTable.Controls.Add(MakeLabel(UnitName+Sup(f.Power)));
   }
   // Fabrication and root radius only for wide-flange and channel sections.
   if(s.Shape==SOLLAVIK.Frame3D.Sections.SectionShape.WideFlange||s.Shape==SOLLAVIK.Frame3D.Sections.SectionShape.Channel)AddFabrication(s);
   // The arrangement rows appear whenever the shape allows back-to-back pieces.
   if(!s.IsTapered&&s.Allows(SOLLAVIK.Frame3D.Sections.SectionArrangement.BackToBack))AddArrangement(s);
   // The bend radius row appears when ColdFormedGeometry can describe the section, or one piece of
   // a built-up one; a user-defined cold-formed section already has R among its own rows.
   if(!cold&&SOLLAVIK.Frame3D.Design.ColdFormedGeometry.From(s.IsBuiltUp?s.Piece():s,SOLLAVIK.Frame3D.Model.DisplayUnits.Model)!=null)AddBendRadius(s);
   // The concrete rows are always present; UpdateConcreteFields enables them only for concrete.
   AddConcrete(s);
   dimsTable.ResumeLayout();
   _loading=false;
   // New controls start editable, so the lock is applied again.
   ApplyLock();
  }

  /// <summary>Hot-rolled or welded fabrication of a wide-flange or channel section,
  /// plus the root radius of hot-rolled sections.</summary>
  private void AddFabrication(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // Two rows: fabrication and root radius.
   dimsTable.RowCount+=2;
   var fab=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=130};fab.Items.Add("Hot-rolled");fab.Items.Add("Welded (built-up)");
   fab.SelectedIndex=SOLLAVIK.Frame3D.Sections.FlangedSection.Of(s).IsWelded?1:0;
   dimTips.SetToolTip(fab,"Hot-rolled: web height h = d − 2c (fillets excluded) and the rolled flange limits.\nWelded: h = d − 2tf and the built-up flange limits with kc = 4/√(h/tw) (AISC Table B4.1).");
   // Root radius is a length, converted with the unit factor alone.
   var root=new TextBox{Width=100};root.Text=(s.RootRadius/UnitFactor).ToString("G6",CultureInfo.CurrentCulture);
   // Only a hot-rolled section uses a root radius, so the box is disabled for welded fabrication.
   root.Enabled=!SOLLAVIK.Frame3D.Sections.FlangedSection.Of(s).IsWelded;
   dimTips.SetToolTip(root,"Root radius between web and flange of a hot-rolled section: c = tf + r (0 = not known: h = d − 2tf, conservative). Library sections use the published c.");
   // Writes only when the captured section is a FlangedSection; the root box is re-enabled from
   // the result.
   fab.SelectedIndexChanged+=(o,e)=>{if(!_loading){if(s is SOLLAVIK.Frame3D.Sections.FlangedSection fsx)fsx.IsWelded=fab.SelectedIndex==1;root.Enabled=!SOLLAVIK.Frame3D.Sections.FlangedSection.Of(s).IsWelded;SetDirty(true);}};
   // Zero is accepted; a negative or unreadable entry only tints the box and keeps the stored
   // value. Example: metre model, mm chosen, typing 12 stores 0.012.
   root.TextChanged+=(o,e)=>{if(!_loading){if(TryParse(root.Text,out var v)&&v>=0){root.BackColor=SystemColors.Window;s.RootRadius=v*UnitFactor;SetDirty(true);}else root.BackColor=Color.MistyRose;}};
   // The empty third cell keeps the three-column grid aligned.
   dimsTable.Controls.Add(MakeLabel("Fabrication"));dimsTable.Controls.Add(fab);dimsTable.Controls.Add(MakeLabel(""));
   dimsTable.Controls.Add(MakeLabel("Root radius  r"));dimsTable.Controls.Add(root);dimsTable.Controls.Add(MakeLabel(UnitName));
   }

  /// <summary>Cold-formed type: plain C, lipped C, Z with 90° lips or Z with 45° lips.</summary>
  private static int CfType(SOLLAVIK.Frame3D.Sections.Section s){if(s is SOLLAVIK.Frame3D.Sections.ZSection z)return z.Lips45?3:2;return s is SOLLAVIK.Frame3D.Sections.LippedCSection?1:0;}
  // one naming source for both creation and the edits
  private static string CfName(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // k converts model lengths to mm, so generated names are always in mm whatever unit is chosen.
   double k=SOLLAVIK.Frame3D.Model.DisplayUnits.Model.LengthToMm;int type=CfType(s);
   // Example in a metre model: lipped C with H 0.2, B 0.075, lip 0.02 and t 0.002 gives "CF LC
   // 200x75x20/2"; a plain C, or a lip of 0, leaves out the lip part.
   string nm=CfPrefix[type]+" "+jj(SOLLAVIK.Frame3D.Sections.Section.HOf(s),k)+"x"+jj(SOLLAVIK.Frame3D.Sections.Section.BOf(s),k)+
    (type>0&&s.Table.Lip>0?"x"+jj(s.Table.Lip,k):"")+"/"+jj(SOLLAVIK.Frame3D.Sections.Section.TOf(s),k);
   // Built-up sections get the arrangement and the gap in mm appended through BuiltUpName.
   return s.IsBuiltUp?SOLLAVIK.Frame3D.Sections.Section.BuiltUpName(nm,s.Arrangement,(s.Gap*k).ToString("0.##",CultureInfo.InvariantCulture)+" mm"):nm;
  }

  /// <summary>Switches to a user-defined cold-formed section keeping the current dimensions.</summary>
  private void MakeColdFormed(){var s=Current;if(s==null||SOLLAVIK.Frame3D.Design.ColdFormedGeometry.IsCustom(s))return;
   // A tapered draft is first turned into a single section; s is re-read because ChangeShape
   // replaces _draft.
   if(s.IsTapered){ChangeShape(SOLLAVIK.Frame3D.Sections.SectionShape.General);s=Current;}
   // The generated name replaces the old one, and LoadCurrent re-checks the cold-formed button and
   // builds its rows.
   _draft=s=SOLLAVIK.Frame3D.Design.ColdFormedGeometry.MakeCustom(s);s.Name=CfName(s);SetDirty(true);LoadCurrent();}

  private void AddColdFormedDims(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // Six rows: the type and five dimensions.
   dimsTable.RowCount+=6;
   var type=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=130};type.Items.AddRange(CfTypes);type.SelectedIndex=CfType(s);
   dimTips.SetToolTip(type,"Plain C, lipped C, or Z with lips at 90° or 45° (out-to-out dimensions).");
   dimsTable.Controls.Add(MakeLabel("Type"));dimsTable.Controls.Add(type);dimsTable.Controls.Add(MakeLabel(""));
   // Set by the row builder when it creates the lip box, so it can be disabled for a plain C.
   TextBox lipBox=null;
   // Each edit is a transaction: applied, recomputed and reverted with the reason when the dimensions
   // are not valid; a name that still matches the old dimensions follows the new ones.
   System.Func<System.Action,string> apply=ch=>{
    // Captures the generated name and the old table reference and H, B and t before the change.
    string oldName=CfName(s);var oldTable=s.Table;double h=SOLLAVIK.Frame3D.Sections.Section.HOf(s),oldB=SOLLAVIK.Frame3D.Sections.Section.BOf(s),t=SOLLAVIK.Frame3D.Sections.Section.TOf(s);
    // The change goes to a copy of the table, so reverting only needs the old reference back; H, B
    // and t are restored through their setters.
    s.Table=s.Table.Copy();ch();
    string e=SOLLAVIK.Frame3D.Design.ColdFormedGeometry.Recompute(s);
    // On error the section gets back its old table and dimensions, and the reason is returned for
    // display.
    if(e!=null){s.Table=oldTable;SOLLAVIK.Frame3D.Sections.Section.SetH(s,h);SOLLAVIK.Frame3D.Sections.Section.SetB(s,oldB);SOLLAVIK.Frame3D.Sections.Section.SetT(s,t);return e;}
    // Only a name that still equals the generated one follows: "CF C 200x75/2" with a new depth of
    // 250 mm becomes "CF C 250x75/2", while a name the user typed stays.
    if(s.Name==oldName){s.Name=CfName(s);bool l=_loading;_loading=true;nameBox.Text=s.Name;_loading=l;}
    SetDirty(true);RefreshPreview();return null;};
   System.Action<string,string,System.Func<double>,System.Action<double>,string> cold=(label,sym,get,set,tip)=>{
    // Every value in these rows is a length, so only the plain unit factor applies.
    var tb=new TextBox{Width=100,Text=(get()/UnitFactor).ToString("G6",CultureInfo.CurrentCulture)};dimTips.SetToolTip(tb,tip);
    // A negative or unreadable entry gives the message without touching the section; otherwise
    // apply runs, and its result tints the box and fills the error label.
    tb.TextChanged+=(o,e)=>{if(_loading)return;string r=TryParse(tb.Text,out var v)&&v>=0?apply(()=>set(v*UnitFactor)):"Type a number.";tb.BackColor=r==null?SystemColors.Window:Color.MistyRose;errorLabel.Text=r??"";};
    dimsTable.Controls.Add(MakeLabel(label+"  "+sym));dimsTable.Controls.Add(tb);dimsTable.Controls.Add(MakeLabel(UnitName));
    // The lip box is found by its symbol.
    if(sym=="D")lipBox=tb;};
   // Depth, flange width and thickness go through Section's setters; lip and bend radius are
   // written to the table directly.
   cold("Depth (out to out)","H",()=>SOLLAVIK.Frame3D.Sections.Section.HOf(s),v=>SOLLAVIK.Frame3D.Sections.Section.SetH(s,v),"Out-to-out depth of the web.");
   cold("Flange width (out to out)","B",()=>SOLLAVIK.Frame3D.Sections.Section.BOf(s),v=>SOLLAVIK.Frame3D.Sections.Section.SetB(s,v),"Out-to-out width of each flange.");
   cold("Lip (out to out)","D",()=>s.Table.Lip,v=>s.Table.Lip=v,"Out-to-out length of the lip (lipped C and Z).");
   cold("Thickness","t",()=>SOLLAVIK.Frame3D.Sections.Section.TOf(s),v=>SOLLAVIK.Frame3D.Sections.Section.SetT(s,v),"Sheet thickness (design thickness, without coating).");
   cold("Inside bend radius","R",()=>s.Table.R,v=>s.Table.R=v,"Inside radius of the corners: the properties are computed with the corners bent to R, and the flat widths w = out-to-out − R − t.");
   // A plain C (type 0) has no lip.
   lipBox.Enabled=CfType(s)!=0;
   // mm is one millimetre expressed in model length units.
   type.SelectedIndexChanged+=(o,e)=>{if(_loading)return;int a=type.SelectedIndex;double mm=1/SOLLAVIK.Frame3D.Model.DisplayUnits.Model.LengthToMm;
    var n=((SOLLAVIK.Frame3D.Sections.ColdFormedSection)s).AsFamily(SOLLAVIK.Frame3D.Sections.ColdFormedSection.Families[a]);   // keeps depth, flange width and thickness
    // A plain C gets lip 0; other types get a 20 mm lip when the current lip is not longer than
    // the thickness, e.g. 0.02 in a metre model after switching from a plain C.
    if(a==0)n.Table.Lip=0;else if(n.Table.Lip<=SOLLAVIK.Frame3D.Sections.Section.TOf(n))n.Table.Lip=20*mm;
    // The two Z types (2 and 3) are made single with zero gap when built-up.
    if(a>=2&&n.IsBuiltUp){n.Arrangement=SOLLAVIK.Frame3D.Sections.SectionArrangement.Single;n.Gap=0;}
    string err=SOLLAVIK.Frame3D.Design.ColdFormedGeometry.Recompute(n);errorLabel.Text=err??"";
    // On success the new object becomes the draft and LoadCurrent rebuilds every row, this combo
    // included; on failure the combo goes back to the old type under the guard and the draft is
    // unchanged.
    if(err==null){if(s.Name==CfName(s))n.Name=CfName(n);_draft=n;SetDirty(true);LoadCurrent();}else{bool l=_loading;_loading=true;type.SelectedIndex=CfType(s);_loading=l;}};
  }
  private static Bitmap ColdFormedIcon()
  {
   var bmp=new Bitmap(44,34);using(var g=Graphics.FromImage(bmp)){using(var pen=new Pen(Color.FromArgb(30,70,140),2.6f)){g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;pen.LineJoin=System.Drawing.Drawing2D.LineJoin.Round;
     // Traces a C opening to the right: upper lip, top flange, rounded corner, web, rounded
     // corner, bottom flange, lower lip.
     using(var p=new System.Drawing.Drawing2D.GraphicsPath()){p.AddLines(new[]{new PointF(30,11),new PointF(30,4),new PointF(17,4)});p.AddArc(13,4,8,8,270,-90);p.AddLines(new[]{new PointF(13,8),new PointF(13,26)});p.AddArc(13,22,8,8,180,-90);p.AddLines(new[]{new PointF(17,30),new PointF(30,30),new PointF(30,23)});g.DrawPath(pen,p);}}}
   return bmp;
  }

  /// <summary>The inside bend radius R: the library's radius keeps the published properties; another radius
  /// bends the corners to R and the properties follow.</summary>
  private void AddBendRadius(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // One row for the bend radius.
   dimsTable.RowCount+=1;
   var r=new TextBox{Width=100,Tag=ArrangementTag};   // never locked, also for a library section
   // Shows the table's radius when there is a table, otherwise the root radius.
   r.Text=((s.Table!=null?s.Table.R:s.RootRadius)/UnitFactor).ToString("G6",CultureInfo.CurrentCulture);
   dimTips.SetToolTip(r,"Inside bend radius of the corners. The library's radius keeps the published properties; another radius gives the properties of the section with its corners bent to R (rounded centre line), and the design's flat widths w = out-to-out − R − t follow it.");
   r.TextChanged+=(o,e)=>{if(_loading)return;
    // SetBendRadius returns null on success or the reason it refused the value.
    string err=TryParse(r.Text,out double v)?SOLLAVIK.Frame3D.Design.ColdFormedGeometry.SetBendRadius(s,v*UnitFactor):"Type a number.";
    r.BackColor=err==null?SystemColors.Window:Color.MistyRose;
    // The tooltip carries the reason while the value is refused.
    dimTips.SetToolTip(r,err??"Inside bend radius of the corners (the library's radius keeps the published properties).");
    if(err==null){SetDirty(true);RefreshPreview();}};
   dimsTable.Controls.Add(MakeLabel("Inside bend radius  R"));dimsTable.Controls.Add(r);dimsTable.Controls.Add(MakeLabel(UnitName));
  }

  /// <summary>Arrangement of two identical pieces with a gusset between them: back to back, or two angles
  /// crossed in an X (star); the properties are those of both pieces together.</summary>
  private void AddArrangement(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // Star is offered only for angles.
   bool star=s.Shape==SOLLAVIK.Frame3D.Sections.SectionShape.Angle;
   // Legs differing by more than 1e-9 model units count as unequal and add a third row. Example: a
   // metre-model L with H 0.1 and B 0.08 gets three rows.
   bool unequal=star&&Math.Abs(SOLLAVIK.Frame3D.Sections.Section.HOf(s)-SOLLAVIK.Frame3D.Sections.Section.BOf(s))>1e-9;dimsTable.RowCount+=unequal?3:2;
   var arr=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=170,Tag=ArrangementTag};arr.Items.Add("Single");
   arr.Items.Add(star?"Double, back to back (2L)":s.Shape==SOLLAVIK.Frame3D.Sections.SectionShape.Channel?"Double, back to back (2C)":"Double C, back to back");
   if(star)arr.Items.Add("Star (two angles in an X)");
   // Star maps to item 2 only for angles, back-to-back to 1, anything else to Single.
   arr.SelectedIndex=s.Arrangement==SectionArrangement.Star&&star?2:s.Arrangement==SectionArrangement.BackToBack?1:0;
   dimTips.SetToolTip(arr,"Two identical pieces with a gusset between them: back to back (double angles, double channels, double cold-formed C) or two angles crossed in an X (star). The dimensions above are those of one piece.\nDesign: the number of connectors along a member is set with its design parameters (Connectors).");
   // Gusset thickness is a length, shown in the chosen unit.
   var gap=new TextBox{Width=100,Tag=ArrangementTag,Text=(s.Gap/UnitFactor).ToString("G6",CultureInfo.CurrentCulture)};
   dimTips.SetToolTip(gap,"Thickness of the gusset (or spacer) between the two pieces; 0 = in contact.");
   ComboBox legs=null;
   if(unequal)
   {
    legs=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=130,Tag=ArrangementTag};
    legs.Items.Add("Long legs");legs.Items.Add("Short legs");legs.SelectedIndex=s.ShortLegsBackToBack?1:0;
    dimTips.SetToolTip(legs,"Unequal angles: which legs are against the gusset (optional; the long legs by default).");
   }
   // Gap and leg choice apply only to a double arrangement.
   Action enable=()=>{bool b=arr.SelectedIndex>0;gap.Enabled=b;if(legs!=null)legs.Enabled=b;};enable();
   // Rewrites arrangement and legs, then rebuilds the name from its base with the gap in the
   // chosen unit; a 0.01 m gap with mm chosen gives "10 mm".
   Action changed=()=>{s.Arrangement=arr.SelectedIndex==2?SectionArrangement.Star:arr.SelectedIndex==1?SectionArrangement.BackToBack:SectionArrangement.Single;if(legs!=null)s.ShortLegsBackToBack=legs.SelectedIndex==1;
    string gu=(s.Gap/UnitFactor).ToString("G6",CultureInfo.CurrentCulture)+" "+UnitName;s.Name=SOLLAVIK.Frame3D.Sections.Section.BuiltUpName(SOLLAVIK.Frame3D.Sections.Section.BaseName(s.Name),s.Arrangement,gu);
    // The name box is updated under the guard so NameBox_TextChanged does not run.
    bool l=_loading;_loading=true;nameBox.Text=s.Name;_loading=l;enable();SetDirty(true);RefreshPreview();};
   arr.SelectedIndexChanged+=(o,e)=>{if(!_loading)changed();};
   if(legs!=null)legs.SelectedIndexChanged+=(o,e)=>{if(!_loading)changed();};
   // Zero means pieces in contact; a negative or unreadable gap only tints the box.
   gap.TextChanged+=(o,e)=>{if(!_loading){if(TryParse(gap.Text,out double v)&&v>=0){gap.BackColor=SystemColors.Window;s.Gap=v*UnitFactor;changed();}else gap.BackColor=Color.MistyRose;}};
   dimsTable.Controls.Add(MakeLabel("Arrangement"));dimsTable.Controls.Add(arr);dimsTable.Controls.Add(MakeLabel(""));
   dimsTable.Controls.Add(MakeLabel("Gusset thickness"));dimsTable.Controls.Add(gap);dimsTable.Controls.Add(MakeLabel(UnitName));
   if(legs!=null){dimsTable.Controls.Add(MakeLabel("Against the gusset"));dimsTable.Controls.Add(legs);dimsTable.Controls.Add(MakeLabel(""));}
  }

  /// <summary>Longitudinal steel ratio and cover to bar centre for reinforced-concrete members.</summary>
  private void AddConcrete(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // Two rows: cover and reinforcement ratio.
   dimsTable.RowCount+=2;
   var mat=MaterialById(s.MaterialId);
   // Cover is kept in millimetres (CoverMm), so it is shown without unit conversion and labelled
   // "mm".
   _coverBox=new TextBox{Width=100,Text=s.CoverFor(mat).ToString("G6",CultureInfo.CurrentCulture)};
   _rhoBox=new TextBox{Width=100,Text=s.RhoFor(mat).ToString("G6",CultureInfo.CurrentCulture)};
   dimTips.SetToolTip(_coverBox,"Concrete design: distance from the face to the centre of the longitudinal bars (d = h − cover). Active when the section's material is concrete. A member can override it (Design parameters).");
   dimTips.SetToolTip(_rhoBox,"Concrete design: longitudinal reinforcement ratio ρg used to check members in compression (bars split over the two faces; around the perimeter of circles). 1–8 % (ACI 318 §10.6.1.1).");
   // Cover must be above zero; anything else only tints the box.
   _coverBox.TextChanged+=(o,e)=>{if(!_loading){if(TryParse(_coverBox.Text,out double v)&&v>0){_coverBox.BackColor=SystemColors.Window;s.CoverMm=v;SetDirty(true);}else _coverBox.BackColor=Color.MistyRose;}};
   // Accepts values above 0 up to 8; 1.5 is stored, while 0 or 9 only tints the box.
   _rhoBox.TextChanged+=(o,e)=>{if(!_loading){if(TryParse(_rhoBox.Text,out double v)&&v>0&&v<=8){_rhoBox.BackColor=SystemColors.Window;s.RhoColumnPct=v;SetDirty(true);}else _rhoBox.BackColor=Color.MistyRose;}};
   dimsTable.Controls.Add(MakeLabel("Cover to bar centre"));dimsTable.Controls.Add(_coverBox);dimsTable.Controls.Add(MakeLabel("mm"));
   dimsTable.Controls.Add(MakeLabel("ρg (concrete columns)"));dimsTable.Controls.Add(_rhoBox);dimsTable.Controls.Add(MakeLabel("%"));
   // Enables the boxes and refreshes their text for the section's material.
   UpdateConcreteFields();
  }

  private void UpdateConcreteFields()
  {
   // Nothing to update before the first AddConcrete or once its boxes are disposed.
   if(_coverBox==null||_rhoBox==null||_coverBox.IsDisposed)return;
   var s=Current;var m=s!=null?MaterialById(s.MaterialId):null;
   // Only a non-tapered section whose material is concrete has active boxes.
   bool concrete=s!=null&&!s.IsTapered&&m!=null&&m.Type==SOLLAVIK.Frame3D.Materials.MaterialType.Concrete;
   _coverBox.Enabled=_rhoBox.Enabled=concrete;
   // The shown values depend on the material, so they are refilled under the guard and any error
   // tint is cleared.
   if(s!=null){bool l=_loading;_loading=true;_coverBox.Text=s.CoverFor(m).ToString("G6",CultureInfo.CurrentCulture);_rhoBox.Text=s.RhoFor(m).ToString("G6",CultureInfo.CurrentCulture);_coverBox.BackColor=_rhoBox.BackColor=SystemColors.Window;_loading=l;}
  }

  private void ApplyLock()
  {
   // The lock follows the section as it was opened, not the current draft.
   bool lib=IsLibrary(Saved);
   nameBox.ReadOnly=lib;materialCombo.Enabled=Current==null||!Current.IsTapered;
   foreach(var b in ShapeButtons)b.Enabled=!lib;
   foreach(Control c in dimsTable.Controls)
   {
       if(ArrangementTag.Equals(c.Tag))continue;    // bend radius / arrangement are never locked
    // Text boxes become read-only but stay selectable; combos are disabled only when locked and
    // are never re-enabled here, which holds because LoadDims creates new ones.
    if(c is TextBox tb)tb.ReadOnly=lib;else if(c is ComboBox cb&&lib)cb.Enabled=false;
   }
  }

  private static Label MakeLabel(string text)
  {
   // The top margin lines the label text up with the text inside the boxes beside it.
   var l=new Label();l.Text=text;l.AutoSize=true;l.Margin=new Padding(0,6,0,0);return l;
  }

  private void DimensionBox_TextChanged(object sender,EventArgs e)
  {
   if(_loading)return;
   // The Tag was set by LoadDims with the field, its scale and the section it belongs to.
   var tb=(TextBox)sender;var input=(DimensionInput)tb.Tag;
   var f=input.Field;var s=input.Section;double scale=input.Scale;
   // Dimensions must be above zero; anything else only tints the box.
   if(TryParse(tb.Text,out double v)&&v>0)
   {
    tb.BackColor=SystemColors.Window;
    // Compared in model units with a relative tolerance, so retyping the shown value keeps a
    // library table. Example: stored 0.3 shown as 30 cm; retyping 30 gives 30 × 0.01 and changes
    // nothing, while 31 gives 0.31 and drops the table.
    if(Math.Abs(f.Get(s)-v*scale)>1e-12*Math.Max(1,Math.Abs(v*scale)))s.Table=null;   // hand-edited: properties are computed from here
    // Writes through the field's setter in model units, then redraws.
    f.Set(s,v*scale);SetDirty(true);RefreshPreview();
   }
   else tb.BackColor=Color.MistyRose;
  }

  // Current culture first, invariant culture as fallback.
  private static bool TryParse(string s,out double v){return double.TryParse(s,System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.CurrentCulture,out v)||double.TryParse(s,System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out v);}

  // ------------------------------------------------------------------ properties panel

  /// <summary>Listing for tapered sections: A and I at five positions along the member.</summary>
  private static string TaperPropsText(SOLLAVIK.Frame3D.Sections.Section s)
  {
   // An unresolved or invalid taper lists only its error.
   string err=SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperError;if(err!=null)return "Tapered section:\n"+err;
   // Symbols come from the display units, not from the dialog's dimension unit.
   string A=SOLLAVIK.Frame3D.Model.DisplayUnits.Sym(SOLLAVIK.Frame3D.Model.UnitKind.Area),I=SOLLAVIK.Frame3D.Model.DisplayUnits.Sym(SOLLAVIK.Frame3D.Model.UnitKind.Inertia);
   var l=new System.Collections.Generic.List<string>{
    "Tapered:  "+SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperStart.Name+"  →  "+SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperEnd.Name,
    SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperByDimensions?"Same shape ("+SOLLAVIK.Frame3D.Sections.Section.ShapeName(SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperStart.Shape)+"): dimensions vary linearly":
      "Different shapes: A linear, I "+SOLLAVIK.Frame3D.Sections.TaperedSection.Of(s).TaperLaw.ToString().ToLowerInvariant()+" (analysis only, not designed)",
    "Preview: the start section.","",

    $"{"",-8}{"A ["+A+"]",-16}{"I (frame) ["+I+"]",-20}"};
   // Five stations from start (0) to end (1); At gives A and Imajor at each.
   double[] pos={0,0.25,0.5,0.75,1};string[] names={"start","1/4","middle","3/4","end"};
   for(int i=0;i<pos.Length;i++)
   {var x=s.At(pos[i]);string n=names[i];l.Add($"{n,-8}{Q(x.A,SOLLAVIK.Frame3D.Model.UnitKind.Area),-16}{Q(x.Imajor,SOLLAVIK.Frame3D.Model.UnitKind.Inertia),-20}");}
   l.Add("");l.Add("The analysis divides each member into 16 pieces with the section at the middle of each piece.");
   return string.Join("\n",l);
  }

  /// <summary>Superscript for a unit that is raised to a power (e.g. "m²").</summary>
  private static string Sup(int p){switch(p){case 2:return "²";case 3:return "³";case 4:return "⁴";default:return "";}}

  /// <summary>Section constant in the display unit (e.g. m⁴), for the properties panel.</summary>
  private static string Q(double v,SOLLAVIK.Frame3D.Model.UnitKind k)=>SOLLAVIK.Frame3D.Model.DisplayUnits.Out(v,k).ToString("G5",System.Globalization.CultureInfo.CurrentCulture);

  private void RefreshPreview()
  {
   var s=Current;if(s==null)return;
   errorLabel.Text=s.Properties.Error??"";
   // A tapered section draws its start (position 0).
   preview.Set(s.IsTapered?s.At(0):s,UnitFactor,UnitName);
   // The listing uses the unit selected now, so it matches the boxes.
   propsLabel.Text=Describe(s,unitsCombo.SelectedIndex);
  }

  /// <summary>One cross-section property rendered in its powers-of-unit form with the unit's superscript,
  /// e.g. "A    = 297.9 cm²" (jl gives the number, jk the dimension).</summary>
  private static string jl(double v,int pow,double factor,string name){double q=v/Math.Pow(factor,pow);return q.ToString(Math.Abs(q)>=100000||(v!=0&&Math.Abs(q)<0.01)?"0.####E+0":"G6",CultureInfo.CurrentCulture);}
  /// <summary>
  /// Power 1 adds nothing because Sup has no superscript for it. jl divides by factor^pow and
  /// switches to exponent form for magnitudes of 100000 or more, or non-zero values below 0.01: Ix
  /// 8e-5 in a metre model prints "8000" in cm but "8E-5" in m.
  /// </summary>
  private static string jk(int pow,string name){return name+Sup(pow);}          // "cm²"
  /// <summary>Text shown in the properties panel for a section in the given display unit (per-position listing for tapered).</summary>
  internal static string Describe(SOLLAVIK.Frame3D.Sections.Section s,int unit)
  {
   // Internal and static so other code can list a section in any unit index; the index is clamped
   // like the combo's.
   double factor=UnitFactorOf(unit);string name=UnitNameOf(unit);
   // Tapered sections return the per-position listing instead of the single-section lines.
   var props=s.Properties;if(s.IsTapered)return TaperPropsText(s);
   if(props.Error!=null)return "Properties cannot be computed:\n"+props.Error;
   var t=s.Table;
   // With a table: shape, user-defined or library, family and mass per metre; without one, just
   // the shape name.
   string src=t!=null?SOLLAVIK.Frame3D.Sections.Section.ShapeName(s.Shape)+"  –  "+(t.Custom?"user-defined":"library section")+" ("+t.Family+"), "+t.MassPerMetre.ToString("0.#")+" kg/m":SOLLAVIK.Frame3D.Sections.Section.ShapeName(s.Shape)??"";
   // Three notes: user-defined cold-formed, published values at the library radius, or values
   // computed for another bend radius.
   string axnote=t==null?"":t.Custom?"Cold-formed, user-defined: properties computed from the dimensions with the corners bent to R (rounded centre line).":
    SOLLAVIK.Frame3D.Design.ColdFormedGeometry.IsPublishedRadius(s)?"Published properties (root fillets / corners included); editing a dimension switches to computed values.":
    "Computed with the inside bend radius R = "+jl(t.R,1,factor,name)+" "+jk(1,name)+" (the published values are for the library's radius).";
   var l=new System.Collections.Generic.List<string>{
    src,axnote,
    $"A       = {jl(props.A,2,factor,name),-14} {jk(2,name)}",
    $"Ix      = {jl(props.Ix,4,factor,name),-14} {jk(4,name)}     Iy = {jl(props.Iy,4,factor,name)} {jk(4,name)}"};
   // Custom shapes skip Ixy, centroid and section moduli.
   if(s.Shape!=SOLLAVIK.Frame3D.Sections.SectionShape.General)
   {
    // Ixy is listed only when it exceeds 1e-9 of the larger of Ix and Iy; the same test adds the
    // closing note.
    if(Math.Abs(props.Ixy)>1e-9*Math.Max(props.Ix,props.Iy))l.Add($"Ixy     = {jl(props.Ixy,4,factor,name),-14} {jk(4,name)}     (unsymmetric section)");
    l.Add($"x̄ , ȳ   = {jl(props.Cx,1,factor,name)} , {jl(props.Cy,1,factor,name)} {jk(1,name)}   (centroid from left / bottom)");
    l.Add($"Sx top  = {jl(props.SxTop,3,factor,name),-14} {jk(3,name)}     Sx bottom = {jl(props.SxBottom,3,factor,name)} {jk(3,name)}");
    l.Add($"Sy      = {jl(props.Sy,3,factor,name),-14} {jk(3,name)}");
   }
   l.Add($"rx      = {jl(props.Rx,1,factor,name),-14} {jk(1,name)}     ry = {jl(props.Ry,1,factor,name)} {jk(1,name)}");
   // Built-up sections add the single-piece radius, the arrangement text and the gusset.
   if(s.IsBuiltUp)
   {
    l.Add($"ri      = {jl(s.PieceMinRadius(),1,factor,name),-14} {jk(1,name)}     (smallest r of one piece, for the connector spacing)");
    l.Add("Built-up: "+SOLLAVIK.Frame3D.Sections.Section.ArrangementText(s.Arrangement).ToLowerInvariant()+", gusset "+jl(s.Gap,1,factor,name)+" "+jk(1,name)+"; the properties are those of the two pieces together.");
    // Star arrangements also list both principal radii.
    if(s.Arrangement==SOLLAVIK.Frame3D.Sections.SectionArrangement.Star)
    {s.PrincipalRadii(out double r1,out double r2);l.Add($"r1 , r2 = {jl(r1,1,factor,name)} , {jl(r2,1,factor,name)} {jk(1,name)}   (principal axes, used for buckling; Ixy is not used by the analysis)");}
   }
   l.Add("");
   l.Add($"J       = {jl(s.J,4,factor,name),-14} {jk(4,name)}     (St. Venant torsion constant)");
   l.Add("");
   // Fixed text giving the local axes used for the frame.
   l.Add("3D frame analysis: the depth h lies along the member's local y. Ix bends about local z (major), Iy about local y (minor), J twists.");
   l.Add("Turn the section on a member with its angle β (property panel).");
   if(Math.Abs(props.Ixy)>1e-9*Math.Max(props.Ix,props.Iy))l.Add("Note: Ixy is not used – the section is analysed about its x-x and y-y axes.");
   return string.Join("\n",l);
  }

  // ------------------------------------------------------------------ drawings (preview + shape icons)
  //  Section drawings: see SectionPreview (one source for the preview and the shape icons).
  private static System.Drawing.RectangleF DrawShape(System.Drawing.Graphics g,SOLLAVIK.Frame3D.Sections.Section s,System.Drawing.RectangleF box,System.Drawing.Brush fill,System.Drawing.Pen outline,out ShapeMap map)
   =>SectionPreview.DrawShape(g,s,box,fill,outline,out map);
  /// <summary>44×34 image of a shape: the same drawing the preview box shows, at the shape's typical proportions.</summary>
  private static System.Drawing.Bitmap ShapeIcon(SOLLAVIK.Frame3D.Sections.SectionShape shape)
  {
   // 44×34, the size used for every shape button.
   var bmp=new System.Drawing.Bitmap(44,34);
   using(var g=System.Drawing.Graphics.FromImage(bmp)){g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
    using(var fill=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(90,140,210)))using(var pen=new System.Drawing.Pen(System.Drawing.Color.FromArgb(30,70,140),1.2f))
    {
     // General has no outline to draw, so it shows the text "A, I" instead.
     if(shape==SOLLAVIK.Frame3D.Sections.SectionShape.General){using(var f=new System.Drawing.Font("Segoe UI",9,System.Drawing.FontStyle.Bold))g.DrawString("A, I",f,System.Drawing.Brushes.SteelBlue,6,8);return bmp;}
     // Starts from typical dimensions, then thickens thin parts so they stay visible at icon size.
     var probe=SOLLAVIK.Frame3D.Sections.Section.Create(shape);probe.ApplyTypicalDimensions();
     // Fixed angle legs and thickness, in model units, chosen for the icon.
     if(probe is SOLLAVIK.Frame3D.Sections.AngleSection angP){angP.H=0.1;angP.B=0.08;angP.T=0.018;}
     if(probe is SOLLAVIK.Frame3D.Sections.FlangedSection flP){flP.Tf*=2;flP.Tw*=2.2;}
     if(probe is SOLLAVIK.Frame3D.Sections.TubeSection tP)tP.T=0.03;
     if(probe is SOLLAVIK.Frame3D.Sections.PipeSection peP)peP.T=0.03;
     // Drawn into a 38×28 box with a 3-pixel margin; the shape map is not needed.
     DrawShape(g,probe,new System.Drawing.RectangleF(3,3,38,28),fill,pen,out _);
    }
   }
   return bmp;
  }

        private void shapeHeader_Click(object sender, EventArgs e)
        {

        }
    }
}
