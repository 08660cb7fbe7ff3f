/*
 * Builds a fixed dialog with two length entries, one for the whole model and one for selected
 * areas, registered with the base form on a 0-to-infinity range; For then enables the selected row
 * only when something is selected.
 */
using System.ComponentModel;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI
{
    /// <summary>Mesh size: the whole model plus the selected areas.</summary>
    public class ShellMeshForm : ValuesForm
    {
        private IContainer components = null;
        private Label modelLabel;
        private TextBox modelBox;
        private Label modelUnit;
        private Label selectedLabel;
        private TextBox selectedBox;
        private Label selectedUnit;
        private Label noteLabel;
        private Button okButton;
        private Button cancelButton;
        private ToolTip tips;

        public ShellMeshForm()
        {
            // Must run first, because Setup and Add receive the controls it creates, and those
            // fields are still null before it.
            InitializeComponent();
            Setup(noteLabel, tips);
            Add(modelBox, UnitKind.Length, 0, double.PositiveInfinity, modelUnit);
            Add(selectedBox, UnitKind.Length, 0, double.PositiveInfinity, selectedUnit);

            Tip("Size of the shell elements in the whole model.", modelLabel, modelBox);
            Tip("Size for the selected areas. 0 = the model setting.", selectedLabel, selectedBox);
        }

        /// <summary>The dialog open around the current selection.</summary>
        public static ShellMeshForm For(int selected)
        {
            ShellMeshForm form = new ShellMeshForm();
            // For example, 3 gives "Selected (3)" and enables the row, while 0 or a negative count
            // gives plain "Selected" and disables the label, box and unit.
            form.selectedLabel.Text = selected > 0 ? $"Selected ({selected})" : "Selected";
            form.selectedBox.Enabled = form.selectedUnit.Enabled = form.selectedLabel.Enabled = selected > 0;

            return form;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // The ToolTip was created with this container, so it is released here too.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            modelLabel = new System.Windows.Forms.Label();
            modelBox = new System.Windows.Forms.TextBox();
            modelUnit = new System.Windows.Forms.Label();
            selectedLabel = new System.Windows.Forms.Label();
            selectedBox = new System.Windows.Forms.TextBox();
            selectedUnit = new System.Windows.Forms.Label();
            noteLabel = new System.Windows.Forms.Label();
            okButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            tips = new System.Windows.Forms.ToolTip(components);
            SuspendLayout();

            modelLabel.AutoSize = true;
            modelLabel.Location = new System.Drawing.Point(12, 15);
            modelLabel.Name = "modelLabel";
            modelLabel.Size = new System.Drawing.Size(70, 15);
            modelLabel.Text = "Model";

            modelBox.Location = new System.Drawing.Point(100, 12);
            modelBox.Name = "modelBox";
            modelBox.Size = new System.Drawing.Size(100, 23);
            modelBox.TextAlign = HorizontalAlignment.Center;

            modelUnit.AutoSize = true;
            modelUnit.Location = new System.Drawing.Point(206, 15);
            modelUnit.Name = "modelUnit";
            modelUnit.Size = new System.Drawing.Size(40, 15);
            modelUnit.Text = "m";

            selectedLabel.AutoSize = true;
            selectedLabel.Location = new System.Drawing.Point(12, 47);
            selectedLabel.Name = "selectedLabel";
            selectedLabel.Size = new System.Drawing.Size(70, 15);
            selectedLabel.Text = "Selected";

            selectedBox.Location = new System.Drawing.Point(100, 44);
            selectedBox.Name = "selectedBox";
            selectedBox.Size = new System.Drawing.Size(100, 23);
            selectedBox.TextAlign = HorizontalAlignment.Center;

            selectedUnit.AutoSize = true;
            selectedUnit.Location = new System.Drawing.Point(206, 47);
            selectedUnit.Name = "selectedUnit";
            selectedUnit.Size = new System.Drawing.Size(40, 15);
            selectedUnit.Text = "m";

            noteLabel.Location = new System.Drawing.Point(12, 68);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new System.Drawing.Size(200, 15);
            noteLabel.Visible = false;

            okButton.Location = new System.Drawing.Point(116, 80);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(80, 27);
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new System.EventHandler(OkButton_Click);

            cancelButton.Location = new System.Drawing.Point(208, 80);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(80, 27);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            tips.AutoPopDelay = 15000;
            tips.InitialDelay = 400;
            tips.ReshowDelay = 100;

            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(300, 119);
            Controls.Add(modelLabel);
            Controls.Add(modelBox);
            Controls.Add(modelUnit);
            Controls.Add(selectedLabel);
            Controls.Add(selectedBox);
            Controls.Add(selectedUnit);
            Controls.Add(noteLabel);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ShellMeshForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Shell Mesh";

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
