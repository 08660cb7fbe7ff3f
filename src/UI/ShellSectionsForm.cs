/*
 * Lets the user manage a working list of shell sections and returns that list, plus which section
 * to give the selected areas, to whoever called Edit. The list holds clones of the model's
 * sections, so adds, edits and deletes touch only those copies, and the caller gets them only when
 * the dialog ends with OK. Area counts per section are taken once, when the form opens; they feed
 * the row text, the property summary and the delete guard. Fill rebuilds the rows and restores the
 * selection, and ShowSelected then syncs the buttons, preview and summary with the selected row.
 */
using SOLLAVIK.Frame3D.Materials;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>
    /// Shell sections: the list of sections an area can use. Add… creates a section and opens it
    /// for editing, where its type is chosen – isotropic, laminated, reinforced concrete or timber
    /// stud wall. OK returns the edited list and, when asked, the section to give the selected areas.
    /// </summary>
    public class ShellSectionsForm : Form
    {
        /// <summary>
        /// AssignId stays 0 unless Assign to Selected, or OK with Assign on OK ticked, stored the
        /// id of the selected section.
        /// </summary>
        public sealed class Result { public List<ShellSection> Sections; public int AssignId; }

        readonly DrawingModel _model;
        readonly List<ShellSection> _list = new List<ShellSection>();
        /// <summary>
        /// Built from the model in the constructor and never updated afterwards, so a section added
        /// or duplicated here always counts as unused.
        /// </summary>
        readonly Dictionary<int, int> _usage = new Dictionary<int, int>();   // area count per section
        int _assignId;
        /// <summary>
        /// True while Fill rebuilds the rows, so the SelectedIndexChanged events raised by Clear
        /// and Add do not each call ShowSelected.
        /// </summary>
        bool _loading;
        /// <summary>
        /// The area count the caller passes in; at 0 or below, both assign controls stay disabled.
        /// </summary>
        readonly int _selectedAreas;

        private System.ComponentModel.IContainer components = null;
        private Panel leftPanel;
        private ListBox sectionList;
        private Label listHeader;
        private FlowLayoutPanel listButtons;
        private Button editButton;
        private Button addButton;
        private Button duplicateButton;
        private Button deleteButton;
        private Panel rightPanel;
        private ShellSectionPreview preview;
        private Label propsLabel;
        private Panel bottomPanel;
        private Label noteLabel;
        private Button assignButton;
        private Label statusLabel;
        private CheckBox assignCheck;
        private Button okButton;
        private Button cancelButton;
        private ToolTip tips;

        public ShellSectionsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so every control exists before the
        /// fields and labels below are set.
        /// </summary>
        private ShellSectionsForm(DrawingModel model, int selectedAreas) : this()
        {
            _model = model; _selectedAreas = selectedAreas;
            foreach (var s in model.ShellSections) _list.Add(s.Clone());
            // Counts how many areas use each section id, skipping ids of 0 or below; areas using
            // 3, 3 and 5 give {3: 2, 5: 1}.
            foreach (var a in model.Areas()) if (a.ShellSectionId > 0)
                    _usage[a.ShellSectionId] = (_usage.ContainsKey(a.ShellSectionId) ? _usage[a.ShellSectionId] : 0) + 1;
            preview.Model = model;
            assignButton.Enabled = assignCheck.Enabled = selectedAreas > 0;
            assignCheck.Checked = selectedAreas > 0;
            statusLabel.Text = selectedAreas <= 0
                ? "No area selected: select areas in the model to give them a section."
                : $"{selectedAreas} area{(selectedAreas == 1 ? "" : "s")} selected.";
            FormHelp.Attach(this, noteLabel);
            // Selects the first section, or shows the empty-list prompt when the model has none.
            Fill(_list.Count > 0 ? _list[0] : null);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or closed; otherwise returns the working list
        /// itself, together with the id chosen for assignment.
        /// </summary>
        public static Result? Edit(IWin32Window owner, DrawingModel model, int selectedAreas)
        {
            using var f = new ShellSectionsForm(model, selectedAreas);
            if (f.ShowDialog(owner) != DialogResult.OK) return null;
            return new Result { Sections = f._list, AssignId = f._assignId };
        }

        private ShellSection? Selected
        {
            get
            {
                int i = sectionList.SelectedIndex;
                // Row index i is _list[i] because Fill adds the rows in list order; out of range
                // or -1 gives null.
                return i >= 0 && i < _list.Count ? _list[i] : null;
            }
        }

        // --- list ---

        private void SectionList_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (!_loading) ShowSelected();
        }

        private void SectionList_DoubleClick(object? sender, EventArgs e) => EditSelected();

        private void SectionList_KeyDown(object? sender, KeyEventArgs e)
        {
            // SuppressKeyPress stops Enter from also raising a KeyPress after the editor has been
            // opened.
            if (e.KeyCode == Keys.Enter) { EditSelected(); e.Handled = e.SuppressKeyPress = true; }
            else if (e.KeyCode == Keys.Delete) { DeleteSelected(); e.Handled = true; }
        }

        /// <summary>
        /// Gives rows such as "4: Slab 200 – Reinforced Concrete, &lt;thickness&gt; (2 areas)"; the
        /// area suffix is left off when the count is 0.
        /// </summary>
        private string ItemText(ShellSection s)
        {
            _usage.TryGetValue(s.Id, out int uses);
            return $"{s.Id}: {s.Name} – {TypeName(s)}, {DisplayUnits.Text(s.Thickness, UnitKind.Length)}"
                 + (uses > 0 ? $" ({uses} area{(uses == 1 ? "" : "s")})" : "");
        }

        private string TypeName(ShellSection s)
        {
            // The type comes from TypeOf, given the section and its material, not from the Type
            // field alone; any value not listed reads as Isotropic.
            switch (s.TypeOf(_model.GetMaterial(s.MaterialId)))
            {
                case ShellSectionType.Laminated: return "Laminated";
                case ShellSectionType.ReinforcedConcrete: return "Reinforced Concrete";
                case ShellSectionType.StudWall: return "Timber Stud Wall";
                default: return "Isotropic";
            }
        }

        private void Fill(ShellSection? select)
        {
            _loading = true;
            sectionList.Items.Clear();
            foreach (var s in _list) sectionList.Items.Add(ItemText(s));
            _loading = false;
            int row = select != null ? _list.IndexOf(select) : -1;
            // When select is null or not in the list, no row is selected after Clear, so
            // ShowSelected shows the empty state.
            if (row >= 0) sectionList.SelectedIndex = row;
            ShowSelected();
        }

        private void ShowSelected()
        {
            var s = Selected;
            duplicateButton.Enabled = deleteButton.Enabled = editButton.Enabled = s != null;
            // Assigning needs both a chosen section and at least one selected area.
            assignButton.Enabled = s != null && _selectedAreas > 0;
            preview.Section = s;
            propsLabel.Text = s == null
                ? "No shell section yet: click Add…"
                : "Type: " + TypeName(s) + "\n" + ShellSectionEditForm.PropertiesText(_model, s)
                  + (s != null && _usage.TryGetValue(s.Id, out int uses) && uses > 0 ? $"\nUsed by {uses} area{(uses == 1 ? "" : "s")}." : "\nNot used yet.");
        }

        // --- buttons ---

        private void EditButton_Click(object? sender, EventArgs e) => EditSelected();
        private void DuplicateButton_Click(object? sender, EventArgs e) => Duplicate();
        private void DeleteButton_Click(object? sender, EventArgs e) => DeleteSelected();
        private void AddButton_Click(object? sender, EventArgs e) => AddNew(ShellSectionType.Isotropic);

        private void AssignButton_Click(object? sender, EventArgs e)
        {
            if (Selected == null) return;
            // Closes with OK whether or not Assign on OK is ticked.
            _assignId = Selected.Id;
            DialogResult = DialogResult.OK;
        }

        private void OkButton_Click(object? sender, EventArgs e)
        {
            // When the box is unticked, no areas are selected or no row is chosen, _assignId keeps
            // its current value, which is 0 unless set earlier.
            if (assignCheck.Checked && _selectedAreas > 0 && Selected != null) _assignId = Selected.Id;
            DialogResult = DialogResult.OK;
        }

        private void EditSelected()
        {
            ShellSection? s = Selected;
            if (s == null) return;
            // The editor works on the list element itself, so Fill is called only to redraw its
            // row text and keep it selected.
            if (ShellSectionEditForm.Edit(this, _model, s, false)) Fill(s);
        }

        private void AddNew(ShellSectionType type)
        {
            int id = 1;
            // The new id is one past the highest in use: ids 1, 2 and 7 give 8, and an empty list
            // gives 1.
            foreach (var x in _list) id = Math.Max(id, x.Id + 1);
            var s = new ShellSection { Id = id, Type = type, MaterialId = DefaultMaterial(type) };
            switch (type)
            {
                // Only the reinforced-concrete and isotropic defaults set a thickness; the other
                // types keep the ShellSection default.
                case ShellSectionType.ReinforcedConcrete: s.Name = "Slab 200"; s.Thickness = 0.2; break;
                case ShellSectionType.Laminated: s.Name = "CLT 105"; break;
                case ShellSectionType.StudWall: s.Name = "Stud Wall"; break;
                case ShellSectionType.Isotropic: s.Name = "Plate " + id; s.Thickness = 0.01; break;
            }
            // A cancelled editor discards the new section, so it never enters the list.
            if (!ShellSectionEditForm.Edit(this, _model, s, isNew: true)) return;
            _list.Add(s);
            Fill(s);
        }

        private int DefaultMaterial(ShellSectionType type)
        {
            // Concrete for reinforced concrete, wood for stud walls, and steel for laminated and
            // isotropic sections.
            var want = type == ShellSectionType.ReinforcedConcrete ? MaterialType.Concrete
                     : type == ShellSectionType.StudWall ? MaterialType.Timber
                     : MaterialType.Steel;
            foreach (var m in _model.Materials) if (m.Type == want) return m.Id;
            // Falls back to the first material when none has the wanted type, and to id 1 when the
            // model has no materials.
            return _model.Materials.Count > 0 ? _model.Materials[0].Id : 1;
        }

        private void Duplicate()
        {
            ShellSection? s = Selected;
            if (s == null) return;
            // Uses the same next-id rule as AddNew; the copy goes straight into the list without
            // opening the editor.
            int id = 1;
            foreach (var x in _list) id = Math.Max(id, x.Id + 1);
            ShellSection copy = s.Clone();
            copy.Id = id; copy.Name = s.Name + " copy";
            _list.Add(copy);
            Fill(copy);
        }

        private void DeleteSelected()
        {
            ShellSection? s = Selected;
            if (s == null) return;
            // Counts come from the model as it was when the form opened, so sections created in
            // this dialog can always be deleted.
            if (_usage.TryGetValue(s.Id, out int uses) && uses > 0)
            {
                MessageBox.Show(this,
                    $"{uses} area(s) use {s.Name}, and every area needs a shell section. Give those " +
                    "areas another section first (select them, choose that section and Assign to " +
                    "Selected – or set Shell section ID in the property panel), then delete this one.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int i = _list.IndexOf(s);
            _list.Remove(s);
            // Moves the selection to the row that took the deleted row's place, or to the last
            // row: deleting row 2 of 3 selects row 1.
            Fill(_list.Count > 0 ? _list[Math.Min(i, _list.Count - 1)] : null);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the ToolTip, so disposing it frees the tooltips as well.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls added later are docked first, so bottomPanel takes the bottom strip, leftPanel
        /// the left edge, and rightPanel fills what is left; likewise, sectionList fills the space
        /// between its header and its buttons.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            leftPanel = new Panel();
            sectionList = new ListBox();
            listHeader = new Label();
            listButtons = new FlowLayoutPanel();
            editButton = new Button();
            addButton = new Button();
            duplicateButton = new Button();
            deleteButton = new Button();
            rightPanel = new Panel();
            preview = new ShellSectionPreview();
            propsLabel = new Label();
            bottomPanel = new Panel();
            noteLabel = new Label();
            assignButton = new Button();
            statusLabel = new Label();
            assignCheck = new CheckBox();
            okButton = new Button();
            cancelButton = new Button();
            tips = new ToolTip(components);
            leftPanel.SuspendLayout();
            listButtons.SuspendLayout();
            rightPanel.SuspendLayout();
            bottomPanel.SuspendLayout();
            SuspendLayout();
            //
            // leftPanel
            //
            leftPanel.Name = "leftPanel";
            leftPanel.Dock = DockStyle.Left;
            leftPanel.Padding = new Padding(8);
            leftPanel.Size = new Size(300, 476);
            leftPanel.Controls.Add(sectionList);
            leftPanel.Controls.Add(listHeader);
            leftPanel.Controls.Add(listButtons);
            //
            // sectionList
            //
            sectionList.Name = "sectionList";
            sectionList.Dock = DockStyle.Fill;
            sectionList.IntegralHeight = false;
            sectionList.ItemHeight = 15;
            sectionList.Size = new Size(284, 334);
            sectionList.SelectedIndexChanged += SectionList_SelectedIndexChanged;
            sectionList.DoubleClick += SectionList_DoubleClick;
            sectionList.KeyDown += SectionList_KeyDown;
            //
            // listHeader
            //
            listHeader.Name = "listHeader";
            listHeader.Dock = DockStyle.Top;
            listHeader.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            listHeader.Size = new Size(284, 20);
            listHeader.Text = "Shell Sections";
            //
            // listButtons
            //
            listButtons.Name = "listButtons";
            listButtons.AutoSize = true;
            listButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            listButtons.Dock = DockStyle.Bottom;
            listButtons.Padding = new Padding(0, 6, 0, 0);
            listButtons.Size = new Size(284, 73);
            listButtons.Controls.Add(editButton);
            listButtons.Controls.Add(addButton);
            listButtons.Controls.Add(duplicateButton);
            listButtons.Controls.Add(deleteButton);
            //
            // editButton
            //
            editButton.Name = "editButton";
            editButton.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
            editButton.Size = new Size(276, 30);
            editButton.Text = "Edit…";
            editButton.UseVisualStyleBackColor = true;
            editButton.Click += EditButton_Click;
            tips.SetToolTip(editButton, "Change the selected section: its type, material, thickness, plies, bars or studs.");
            //
            // addButton
            //
            addButton.Name = "addButton";
            addButton.Size = new Size(86, 27);
            addButton.Text = "Add…";
            addButton.UseVisualStyleBackColor = true;
            addButton.Click += AddButton_Click;
            tips.SetToolTip(addButton, "A new section: Isotropic, Laminated, Reinforced Concrete or Timber Stud Wall.");
            //
            // duplicateButton
            //
            duplicateButton.Name = "duplicateButton";
            duplicateButton.Size = new Size(92, 27);
            duplicateButton.Text = "Duplicate";
            duplicateButton.UseVisualStyleBackColor = true;
            duplicateButton.Click += DuplicateButton_Click;
            tips.SetToolTip(duplicateButton, "A copy of the selected section, to change.");
            //
            // deleteButton
            //
            deleteButton.Name = "deleteButton";
            deleteButton.Size = new Size(86, 27);
            deleteButton.Text = "Delete";
            deleteButton.UseVisualStyleBackColor = true;
            deleteButton.Click += DeleteButton_Click;
            tips.SetToolTip(deleteButton, "Delete the selected section (only when no area uses it).");
            //
            // rightPanel
            //
            rightPanel.Name = "rightPanel";
            rightPanel.Dock = DockStyle.Fill;
            rightPanel.Padding = new Padding(8);
            rightPanel.Size = new Size(460, 476);
            rightPanel.Controls.Add(preview);
            rightPanel.Controls.Add(propsLabel);
            //
            // preview
            //
            preview.Name = "preview";
            preview.BackColor = Color.White;
            preview.BorderStyle = BorderStyle.FixedSingle;
            preview.Dock = DockStyle.Fill;
            preview.Size = new Size(444, 190);
            //
            // propsLabel
            //
            propsLabel.Name = "propsLabel";
            propsLabel.BackColor = Color.FromArgb(248, 248, 250);
            propsLabel.BorderStyle = BorderStyle.FixedSingle;
            propsLabel.Dock = DockStyle.Bottom;
            propsLabel.Font = new Font("Courier New", 9f);
            propsLabel.Padding = new Padding(8);
            propsLabel.Size = new Size(444, 250);
            //
            // bottomPanel
            //
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Size = new Size(760, 78);
            bottomPanel.Controls.Add(noteLabel);
            bottomPanel.Controls.Add(assignButton);
            bottomPanel.Controls.Add(statusLabel);
            bottomPanel.Controls.Add(assignCheck);
            bottomPanel.Controls.Add(okButton);
            bottomPanel.Controls.Add(cancelButton);
            //
            // noteLabel
            //
            noteLabel.Name = "noteLabel";
            noteLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            noteLabel.ForeColor = Color.DimGray;
            noteLabel.Location = new Point(12, 4);
            noteLabel.Size = new Size(550, 38);
            noteLabel.Text = "Double-click a section (or Edit…) to change it. Add… asks for the type: Isotropic (one material and a thickness), "
                + "Laminated (orthotropic plies – CLT, plywood, fibre composites), Reinforced Concrete (the bars of the two faces, "
                + "checked by the slab / wall design) or Timber Stud Wall (the area is the sheathing; the program makes the studs, "
                + "posts and plates). Areas take the thickness, material and behaviour of their section. Assign to Selected gives "
                + "the selected section to the selected areas; with Assign on OK ticked, OK does too. Nothing changes in the model until OK.";
            //
            // assignButton
            //
            assignButton.Name = "assignButton";
            assignButton.Location = new Point(12, 9);
            assignButton.Size = new Size(140, 27);
            assignButton.Text = "Assign to Selected";
            assignButton.UseVisualStyleBackColor = true;
            assignButton.Click += AssignButton_Click;
            tips.SetToolTip(assignButton, "OK, and give the selected section to the selected areas.");
            //
            // statusLabel
            //
            statusLabel.Name = "statusLabel";
            statusLabel.AutoEllipsis = true;
            statusLabel.ForeColor = Color.DimGray;
            statusLabel.Location = new Point(162, 14);
            statusLabel.Size = new Size(586, 20);
            //
            // assignCheck
            //
            assignCheck.Name = "assignCheck";
            assignCheck.AutoSize = true;
            assignCheck.Location = new Point(12, 48);
            assignCheck.Text = "Assign on OK";
            assignCheck.UseVisualStyleBackColor = true;
            tips.SetToolTip(assignCheck, "OK also gives the selected section to the selected areas.");
            //
            // okButton
            //
            okButton.Name = "okButton";
            okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            okButton.Location = new Point(580, 44);
            okButton.Size = new Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OkButton_Click;
            //
            // cancelButton
            //
            cancelButton.Name = "cancelButton";
            cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(668, 44);
            cancelButton.Size = new Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            //
            // tips
            //
            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;
            //
            // ShellSectionsForm
            //
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(760, 554);
            MinimizeBox = false;
            MinimumSize = new Size(780, 520);
            Name = "ShellSectionsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Shell Sections";
            Controls.Add(rightPanel);
            Controls.Add(leftPanel);
            Controls.Add(bottomPanel);
            leftPanel.ResumeLayout(false);
            leftPanel.PerformLayout();
            listButtons.ResumeLayout(false);
            listButtons.PerformLayout();
            rightPanel.ResumeLayout(false);
            rightPanel.PerformLayout();
            bottomPanel.ResumeLayout(false);
            bottomPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
