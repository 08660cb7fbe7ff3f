/*
 * Lets the user edit the model's work planes in place. The list box rows and the model's
 * WorkPlanes list are parallel by index, and every control reads or writes the plane at the
 * selected index. Fill rebuilds the list, and ShowSelected copies one plane into the text boxes,
 * converting to display units. Store writes valid boxes back to that plane when a box loses focus,
 * before activating a plane, and on OK. The _loading flag stops Store and ShowSelected from acting
 * while the list or the boxes are being refilled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Geometry;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

/// <summary>
/// Work planes (Draw → Work planes): the list of user planes — each an origin + two axis
/// directions in space. The active one is where Draw tools place points.
/// </summary>
public class WorkPlanesForm : Form
{
    readonly DrawingModel _model;
    bool _loading;

    ListBox lstPlanes;
    Label lblName;
    TextBox txtName;
    Label lblOriginX;
    TextBox txtOriginX;
    Label lblOriginY;
    TextBox txtOriginY;
    Label lblOriginZ;
    TextBox txtOriginZ;
    Label lblGridU;
    TextBox txtGridU;
    Label lblGridV;
    TextBox txtGridV;
    Label lblExtent;
    TextBox txtExtent;
    Label lblInfo;
    Button btnActivate;
    Button btnDelete;
    Button btnOk;
    Button btnCancel;
    Label lblHint;
    System.ComponentModel.IContainer? components = null;

    public WorkPlanesForm() => InitializeComponent();

    public WorkPlanesForm(DrawingModel model) : this()
    {
        _model = model;
        // Each length label gets the display unit symbol appended, because every box below is
        // typed and shown in display units.
        string sym = DisplayUnits.Sym(UnitKind.Length);
        foreach (var l in new[] { lblOriginX, lblOriginY, lblOriginZ, lblGridU, lblGridV, lblExtent })
            l.Text += $" [{sym}]";
        FormHelp.Attach(this, lblHint, false);
        // Opens with the active plane selected.
        Fill(_model.ActiveWorkPlane);
    }

    void LstPlanes_SelectedIndexChanged(object? sender, EventArgs e) => ShowSelected();
    void Box_Leave(object? sender, EventArgs e) => Store();

    void BtnActivate_Click(object? sender, EventArgs e)
    {
        // Saves the boxes into the plane shown now, before Fill rewrites them for the new
        // selection.
        Store();
        var wp = Selected;
        if (wp != null) { _model.ActiveWorkPlaneId = wp.Id; Fill(wp); }
    }

    void BtnDelete_Click(object? sender, EventArgs e) => DeleteSelected();

    void BtnOk_Click(object? sender, EventArgs e)
    {
        // Pressing Enter triggers the AcceptButton without moving focus, so no Leave fires; this
        // call saves the box still being edited.
        Store();
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Returns null for index -1 (no selection) and for any index past the model list's end.
    /// </summary>
    WorkPlane? Selected =>
        lstPlanes.SelectedIndex >= 0 && lstPlanes.SelectedIndex < _model.WorkPlanes.Count
            ? _model.WorkPlanes[lstPlanes.SelectedIndex] : null;

    /// <summary>
    /// Rebuilds the list, marking the active plane with a dot, and selects `select`. If `select` is
    /// null or not found, the index falls to 0 through the clamp below.
    /// </summary>
    void Fill(WorkPlane? select)
    {
        _loading = true;
        lstPlanes.Items.Clear();
        foreach (var wp in _model.WorkPlanes)
            lstPlanes.Items.Add((wp.Id == _model.ActiveWorkPlaneId ? "● " : "    ") + wp.Name);
        int i = select != null ? _model.WorkPlanes.IndexOf(select) : 0;
        // Cleared before the selection is set, so the selection change can show the plane. The
        // explicit ShowSelected also covers an index that did not change, where no event fires.
        _loading = false;
        lstPlanes.SelectedIndex = Math.Max(0, Math.Min(i, lstPlanes.Items.Count - 1));
        ShowSelected();
    }

    /// <summary>
    /// Converts to display units with at most six decimals and no trailing zeros, for example 2.5
    /// gives "2.5".
    /// </summary>
    static string Num(double stored) => DisplayUnits.Out(stored, UnitKind.Length).ToString("0.######");

    void ShowSelected()
    {
        if (_loading) return;
        var wp = Selected;
        if (wp == null) return;
        // Blocks Store while the boxes hold a mix of this plane's values and the previous plane's.
        _loading = true;
        txtName.Text = wp.Name;
        txtOriginX.Text = Num(wp.Origin.X);
        txtOriginY.Text = Num(wp.Origin.Y);
        txtOriginZ.Text = Num(wp.Origin.Z);
        // A grid given as a list of distances is shown back as that list; otherwise the single
        // step is shown.
        Func<double, double> outx = x => DisplayUnits.Out(x, UnitKind.Length);
        // Distance-list grids show as the list itself; split grids keep the step fields.
        txtGridU.Text = wp.DistancesU != null ? WorkPlane.FormatGrid(wp.DistancesU, outx) : Num(wp.GridSpacing);
        txtGridV.Text = wp.DistancesV != null ? WorkPlane.FormatGrid(wp.DistancesV, outx) : Num(wp.SpacingV);
        txtExtent.Text = Num(wp.GridExtent);
        lblInfo.Text = $"u axis: {wp.U}\nv axis: {wp.V}\nnormal: {wp.Normal}\n" +
                       (wp.Id == _model.ActiveWorkPlaneId ? "This is the active work plane." : "");
        _loading = false;
    }

    /// <summary>Parse a number typed in the display units; false if it is not a number.</summary>
    static bool Parse(TextBox t, out double stored)
    {
        // Any field that fails to parse is left unchanged on the plane, with no message.
        bool ok = GridSystem.TryParseNumber(t.Text.Trim(), out double v);
        stored = ok ? DisplayUnits.In(v, UnitKind.Length) : 0;
        return ok;
    }

    void Store()
    {
        if (_loading) return;
        var wp = Selected;
        if (wp == null) return;
        string newName = txtName.Text.Trim();
        // A blank name is ignored, so a plane always keeps a name.
        bool renamed = newName.Length > 0 && newName != wp.Name;
        if (renamed) wp.Name = newName;
        // The origin changes only when all three coordinates parse, never one axis alone.
        if (Parse(txtOriginX, out double x) && Parse(txtOriginY, out double y) && Parse(txtOriginZ, out double z))
            wp.Origin = new Point3D(x, y, z);
        // A grid spec is a step, "n@d" (equal exact distances) or a distance list.
        Func<double, double> toModel = v => DisplayUnits.In(v, UnitKind.Length);
        if (WorkPlane.TryParseGrid(txtGridU.Text, toModel, out double uStep, out var uDistances, out _)) {
            wp.GridSpacing = uStep;
            wp.DistancesU = uDistances;
        }
        if (WorkPlane.TryParseGrid(txtGridV.Text, toModel, out double vStep, out var vDistances, out _)) {
            wp.DistancesV = vDistances;
            // The v spacing is stored as 0 when it equals the u step within a relative 1e-12. For
            // example, u 0.5 with v 0.5 stores 0, and v 0.6 stores 0.6.
            wp.GridSpacingV = Math.Abs(vStep - wp.GridSpacing) > 1e-12 * wp.GridSpacing ? vStep : 0;
        }
        // GridExtent is the grid's half size, spacing only.
        if (Parse(txtExtent, out double extent) && extent > 0) wp.GridExtent = extent;
        // Keep plane list names current without refilling the whole form.
        if (renamed) { _loading = true; lstPlanes.Items[lstPlanes.SelectedIndex] = (wp.Id == _model.ActiveWorkPlaneId ? "● " : "    ") + wp.Name; _loading = false; }
    }

    void DeleteSelected()
    {
        var wp = Selected;
        if (wp == null) return;
        // Keeps at least one plane, so the model always has one to fall back to as active.
        if (_model.WorkPlanes.Count <= 1) {
            MessageBox.Show(this, "The model needs at least one work plane.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        _model.WorkPlanes.Remove(wp);
        // A deleted active plane hands the active role to the first remaining plane.
        if (_model.ActiveWorkPlaneId == wp.Id) _model.ActiveWorkPlaneId = _model.WorkPlanes[0].Id;
        Fill(_model.ActiveWorkPlane);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls; every text box's Leave event routes to Store.
    /// </summary>
    void InitializeComponent()
    {
        lstPlanes = new ListBox();
        lblName = new Label();
        txtName = new TextBox();
        lblOriginX = new Label();
        txtOriginX = new TextBox();
        lblOriginY = new Label();
        txtOriginY = new TextBox();
        lblOriginZ = new Label();
        txtOriginZ = new TextBox();
        lblGridU = new Label();
        txtGridU = new TextBox();
        lblGridV = new Label();
        txtGridV = new TextBox();
        lblExtent = new Label();
        txtExtent = new TextBox();
        lblInfo = new Label();
        btnActivate = new Button();
        btnDelete = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        lblHint = new Label();
        SuspendLayout();
        //
        // lstPlanes
        //
        lstPlanes.FormattingEnabled = true;
        lstPlanes.IntegralHeight = false;
        lstPlanes.ItemHeight = 15;
        lstPlanes.Location = new Point(12, 12);
        lstPlanes.Name = "lstPlanes";
        lstPlanes.Size = new Size(250, 300);
        lstPlanes.TabIndex = 0;
        lstPlanes.SelectedIndexChanged += LstPlanes_SelectedIndexChanged;
        //
        // lblName
        //
        lblName.Location = new Point(280, 12);
        lblName.Name = "lblName";
        lblName.Size = new Size(150, 24);
        lblName.TabIndex = 1;
        lblName.Text = "Name";
        lblName.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtName
        //
        txtName.Location = new Point(434, 12);
        txtName.Name = "txtName";
        txtName.Size = new Size(166, 23);
        txtName.TabIndex = 2;
        txtName.Leave += Box_Leave;
        //
        // lblOriginX
        //
        lblOriginX.Location = new Point(280, 42);
        lblOriginX.Name = "lblOriginX";
        lblOriginX.Size = new Size(150, 24);
        lblOriginX.TabIndex = 3;
        lblOriginX.Text = "Origin X";
        lblOriginX.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtOriginX
        //
        txtOriginX.Location = new Point(434, 42);
        txtOriginX.Name = "txtOriginX";
        txtOriginX.Size = new Size(166, 23);
        txtOriginX.TabIndex = 4;
        txtOriginX.Leave += Box_Leave;
        //
        // lblOriginY
        //
        lblOriginY.Location = new Point(280, 72);
        lblOriginY.Name = "lblOriginY";
        lblOriginY.Size = new Size(150, 24);
        lblOriginY.TabIndex = 5;
        lblOriginY.Text = "Origin Y";
        lblOriginY.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtOriginY
        //
        txtOriginY.Location = new Point(434, 72);
        txtOriginY.Name = "txtOriginY";
        txtOriginY.Size = new Size(166, 23);
        txtOriginY.TabIndex = 6;
        txtOriginY.Leave += Box_Leave;
        //
        // lblOriginZ
        //
        lblOriginZ.Location = new Point(280, 102);
        lblOriginZ.Name = "lblOriginZ";
        lblOriginZ.Size = new Size(150, 24);
        lblOriginZ.TabIndex = 7;
        lblOriginZ.Text = "Origin Z";
        lblOriginZ.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtOriginZ
        //
        txtOriginZ.Location = new Point(434, 102);
        txtOriginZ.Name = "txtOriginZ";
        txtOriginZ.Size = new Size(166, 23);
        txtOriginZ.TabIndex = 8;
        txtOriginZ.Leave += Box_Leave;
        //
        // lblGridU
        //
        lblGridU.Location = new Point(280, 132);
        lblGridU.Name = "lblGridU";
        lblGridU.Size = new Size(150, 24);
        lblGridU.TabIndex = 9;
        lblGridU.Text = "Grid along u: spacing or n@d";
        lblGridU.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtGridU
        //
        txtGridU.Location = new Point(434, 132);
        txtGridU.Name = "txtGridU";
        txtGridU.Size = new Size(166, 23);
        txtGridU.TabIndex = 10;
        txtGridU.Leave += Box_Leave;
        //
        // lblGridV
        //
        lblGridV.Location = new Point(280, 162);
        lblGridV.Name = "lblGridV";
        lblGridV.Size = new Size(150, 24);
        lblGridV.TabIndex = 11;
        lblGridV.Text = "Grid along v: spacing or n@d";
        lblGridV.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtGridV
        //
        txtGridV.Location = new Point(434, 162);
        txtGridV.Name = "txtGridV";
        txtGridV.Size = new Size(166, 23);
        txtGridV.TabIndex = 12;
        txtGridV.Leave += Box_Leave;
        //
        // lblExtent
        //
        lblExtent.Location = new Point(280, 192);
        lblExtent.Name = "lblExtent";
        lblExtent.Size = new Size(150, 24);
        lblExtent.TabIndex = 13;
        lblExtent.Text = "Grid half size, spacing only";
        lblExtent.TextAlign = ContentAlignment.MiddleLeft;
        //
        // txtExtent
        //
        txtExtent.Location = new Point(434, 192);
        txtExtent.Name = "txtExtent";
        txtExtent.Size = new Size(166, 23);
        txtExtent.TabIndex = 14;
        txtExtent.Leave += Box_Leave;
        //
        // lblInfo
        //
        lblInfo.ForeColor = Color.DimGray;
        lblInfo.Location = new Point(280, 226);
        lblInfo.Name = "lblInfo";
        lblInfo.Size = new Size(320, 96);
        lblInfo.TabIndex = 15;
        //
        // btnActivate
        //
        btnActivate.Location = new Point(12, 322);
        btnActivate.Name = "btnActivate";
        btnActivate.Size = new Size(120, 28);
        btnActivate.TabIndex = 16;
        btnActivate.Text = "Make active";
        btnActivate.UseVisualStyleBackColor = true;
        btnActivate.Click += BtnActivate_Click;
        //
        // btnDelete
        //
        btnDelete.Location = new Point(142, 322);
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(120, 28);
        btnDelete.TabIndex = 17;
        btnDelete.Text = "Delete";
        btnDelete.UseVisualStyleBackColor = true;
        btnDelete.Click += BtnDelete_Click;
        //
        // btnOk
        //
        btnOk.Location = new Point(414, 360);
        btnOk.Name = "btnOk";
        btnOk.Size = new Size(90, 28);
        btnOk.TabIndex = 18;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        btnOk.Click += BtnOk_Click;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(512, 360);
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size(90, 28);
        btnCancel.TabIndex = 19;
        btnCancel.Text = "Cancel";
        btnCancel.UseVisualStyleBackColor = true;
        //
        // lblHint
        //
        lblHint.AutoSize = true;
        lblHint.ForeColor = Color.DimGray;
        lblHint.Location = new Point(12, 366);
        lblHint.Name = "lblHint";
        lblHint.Size = new Size(390, 15);
        lblHint.TabIndex = 20;
        lblHint.Text = "New planes: Draw → Work plane (XY at Z, XZ at Y, YZ at X, 3 nodes, Offset).";
        //
        // WorkPlanesForm
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(620, 400);
        Controls.Add(lstPlanes);
        Controls.Add(lblName);
        Controls.Add(txtName);
        Controls.Add(lblOriginX);
        Controls.Add(txtOriginX);
        Controls.Add(lblOriginY);
        Controls.Add(txtOriginY);
        Controls.Add(lblOriginZ);
        Controls.Add(txtOriginZ);
        Controls.Add(lblGridU);
        Controls.Add(txtGridU);
        Controls.Add(lblGridV);
        Controls.Add(txtGridV);
        Controls.Add(lblExtent);
        Controls.Add(txtExtent);
        Controls.Add(lblInfo);
        Controls.Add(btnActivate);
        Controls.Add(btnDelete);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        Controls.Add(lblHint);
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "WorkPlanesForm";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Work planes";
        ResumeLayout(false);
        PerformLayout();
    }
}
