using System;
using System.Drawing;
using System.Windows.Forms;

namespace SOLLAVIK.Frame3D.UI
{
    public partial class MainForm : Form, IRibbonCommandHost
    {
        private void InitializeComponentPart4()
        {
            btnAnalysisSpectrum.IconName = "spectrum";
            btnAnalysisSpectrum.Large = true;
            btnAnalysisSpectrum.Location = new Point(218, 15);
            btnAnalysisSpectrum.Name = "btnAnalysisSpectrum";
            btnAnalysisSpectrum.Size = new Size(63, 76);
            btnAnalysisSpectrum.TabIndex = 4;
            btnAnalysisSpectrum.Text = "Spectrum";
            btnAnalysisSpectrum.ToolTipText = "Response spectrum (ASCE 7-22 §12.9.1): seismic data, load cases EX and EY, base shear scaling and story drifts";

            btnAnalysisElf.BackColor = Color.Transparent;
            btnAnalysisElf.CommandId = "elf";
            btnAnalysisElf.IconName = "elf";
            btnAnalysisElf.Large = true;
            btnAnalysisElf.Location = new Point(283, 15);
            btnAnalysisElf.Name = "btnAnalysisElf";
            btnAnalysisElf.Size = new Size(60, 76);
            btnAnalysisElf.TabIndex = 5;
            btnAnalysisElf.Text = "ELF";
            btnAnalysisElf.ToolTipText = "Equivalent lateral force procedure (ASCE 7-22 §12.8): base shear V = Cs·W, the level forces, accidental torsion, load cases and drifts";

            grpAnalysisModes.BackColor = Color.Transparent;
            grpAnalysisModes.Controls.Add(pnlAnalysisModes);
            grpAnalysisModes.Controls.Add(btnAnalysisModeShape);
            grpAnalysisModes.Controls.Add(btnAnalysisModeAnimate);
            grpAnalysisModes.Location = new Point(488, 0);
            grpAnalysisModes.Name = "grpAnalysisModes";
            grpAnalysisModes.Size = new Size(394, 121);
            grpAnalysisModes.TabIndex = 2;
            grpAnalysisModes.Text = "Modes";

            pnlAnalysisModes.BackColor = Color.Transparent;
            pnlAnalysisModes.Controls.Add(lblAnalysisModes);
            pnlAnalysisModes.Controls.Add(cboAnalysisModes);
            pnlAnalysisModes.Location = new Point(4, 3);
            pnlAnalysisModes.Name = "pnlAnalysisModes";
            pnlAnalysisModes.Size = new Size(240, 75);
            pnlAnalysisModes.TabIndex = 0;

            lblAnalysisModes.AutoSize = true;
            lblAnalysisModes.Location = new Point(0, 8);
            lblAnalysisModes.Name = "lblAnalysisModes";
            lblAnalysisModes.Size = new Size(130, 15);
            lblAnalysisModes.TabIndex = 0;
            lblAnalysisModes.Text = "Mode Shape";

            cboAnalysisModes.DropDownStyle = ComboBoxStyle.DropDownList;
            cboAnalysisModes.DropDownWidth = 360;
            cboAnalysisModes.FormattingEnabled = true;
            cboAnalysisModes.Location = new Point(0, 35);
            cboAnalysisModes.Name = "cboAnalysisModes";
            cboAnalysisModes.Size = new Size(235, 23);
            cboAnalysisModes.TabIndex = 1;
            cboAnalysisModes.SelectedIndexChanged += new EventHandler(CboAnalysisModes_SelectedIndexChanged);

            btnAnalysisModeShape.BackColor = Color.Transparent;
            btnAnalysisModeShape.CommandId = "mode.shape";
            btnAnalysisModeShape.IconName = "deformed";
            btnAnalysisModeShape.Large = true;
            btnAnalysisModeShape.Location = new Point(248, 15);
            btnAnalysisModeShape.Name = "btnAnalysisModeShape";
            btnAnalysisModeShape.Size = new Size(70, 76);
            btnAnalysisModeShape.TabIndex = 1;
            btnAnalysisModeShape.Text = "Mode Shape";
            btnAnalysisModeShape.ToolTipText = "Mode shape: the deformed shape of the mode chosen in the list (scaled; the size has no meaning)";

            btnAnalysisModeAnimate.BackColor = Color.Transparent;
            btnAnalysisModeAnimate.CommandId = "mode.animate";
            btnAnalysisModeAnimate.IconName = "animate";
            btnAnalysisModeAnimate.Large = true;
            btnAnalysisModeAnimate.Location = new Point(320, 15);
            btnAnalysisModeAnimate.Name = "btnAnalysisModeAnimate";
            btnAnalysisModeAnimate.Size = new Size(70, 76);
            btnAnalysisModeAnimate.TabIndex = 2;
            btnAnalysisModeAnimate.Text = "Animate";
            btnAnalysisModeAnimate.ToolTipText = "Animate: the mode shape chosen in the list swings back and forth; click again to stop";

            tabResults.BackColor = Color.FromArgb(249, 250, 251);
            tabResults.Controls.Add(grpResultsUnits);
            tabResults.Controls.Add(grpResultsSet);
            tabResults.Controls.Add(grpResultsGeneral);
            tabResults.Controls.Add(grpResultsShow);
            tabResults.Controls.Add(grpResultsShell);
            tabResults.Controls.Add(grpResultsScale);
            tabResults.Controls.Add(grpResultsReport);
            tabResults.Location = new Point(0, 28);
            tabResults.Name = "tabResults";
            tabResults.Size = new Size(1284, 121);
            tabResults.TabIndex = 9;
            tabResults.Text = "Results";

            grpResultsUnits.BackColor = Color.Transparent;
            grpResultsUnits.Controls.Add(pnlResultsUnits);
            grpResultsUnits.Location = new Point(2, 0);
            grpResultsUnits.Name = "grpResultsUnits";
            grpResultsUnits.Size = new Size(160, 121);
            grpResultsUnits.TabIndex = 0;
            grpResultsUnits.Text = "Units";

            pnlResultsUnits.BackColor = Color.Transparent;
            pnlResultsUnits.Controls.Add(lblResultsForceUnit);
            pnlResultsUnits.Controls.Add(cboResultsForceUnit);
            pnlResultsUnits.Controls.Add(lblResultsLengthUnit);
            pnlResultsUnits.Controls.Add(cboResultsLengthUnit);
            pnlResultsUnits.Location = new Point(4, 3);
            pnlResultsUnits.Name = "pnlResultsUnits";
            pnlResultsUnits.Size = new Size(150, 65);
            pnlResultsUnits.TabIndex = 0;

            lblResultsForceUnit.AutoSize = true;
            lblResultsForceUnit.Location = new Point(0, 7);
            lblResultsForceUnit.Name = "lblResultsForceUnit";
            lblResultsForceUnit.Size = new Size(36, 15);
            lblResultsForceUnit.TabIndex = 0;
            lblResultsForceUnit.Text = "Force";

            cboResultsForceUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            cboResultsForceUnit.FormattingEnabled = true;
            cboResultsForceUnit.Items.AddRange(new object[] { "N", "kN", "kip", "lbf" });
            cboResultsForceUnit.Location = new Point(65, 3);
            cboResultsForceUnit.Name = "cboResultsForceUnit";
            cboResultsForceUnit.Size = new Size(90, 23);
            cboResultsForceUnit.TabIndex = 1;
            cboResultsForceUnit.SelectedIndexChanged += new EventHandler(UnitCombo_SelectedIndexChanged);

            lblResultsLengthUnit.AutoSize = true;
            lblResultsLengthUnit.Location = new Point(0, 40);
            lblResultsLengthUnit.Name = "lblResultsLengthUnit";
            lblResultsLengthUnit.Size = new Size(44, 15);
            lblResultsLengthUnit.TabIndex = 2;
            lblResultsLengthUnit.Text = "Length";

            cboResultsLengthUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            cboResultsLengthUnit.FormattingEnabled = true;
            cboResultsLengthUnit.Items.AddRange(new object[] { "mm", "m", "in", "ft" });
            cboResultsLengthUnit.Location = new Point(65, 36);
            cboResultsLengthUnit.Name = "cboResultsLengthUnit";
            cboResultsLengthUnit.Size = new Size(90, 23);
            cboResultsLengthUnit.TabIndex = 3;
            cboResultsLengthUnit.SelectedIndexChanged += new EventHandler(UnitCombo_SelectedIndexChanged);

            grpResultsSet.BackColor = Color.Transparent;
            grpResultsSet.Controls.Add(pnlResultSet);
            grpResultsSet.Location = new Point(2, 0);
            grpResultsSet.Name = "grpResultsSet";
            grpResultsSet.Size = new Size(260, 121);
            grpResultsSet.TabIndex = 1;
            grpResultsSet.Text = "Result Set";

            pnlResultSet.BackColor = Color.Transparent;
            pnlResultSet.Controls.Add(cboResultSet);
            pnlResultSet.Controls.Add(lblResultSet);
            pnlResultSet.Location = new Point(4, 3);
            pnlResultSet.Name = "pnlResultSet";
            pnlResultSet.Size = new Size(250, 75);
            pnlResultSet.TabIndex = 0;

            lblResultSet.AutoSize = true;
            lblResultSet.Location = new Point(0, 8);
            lblResultSet.Name = "lblResultSet";
            lblResultSet.Size = new Size(76, 15);
            lblResultSet.TabIndex = 0;
            lblResultSet.Text = "Show Results";

            cboResultSet.DropDownStyle = ComboBoxStyle.DropDownList;
            cboResultSet.DropDownWidth = 360;
            cboResultSet.FormattingEnabled = true;
            cboResultSet.Location = new Point(0, 35);
            cboResultSet.Name = "cboResultSet";
            cboResultSet.Size = new Size(245, 23);
            cboResultSet.TabIndex = 1;
            cboResultSet.SelectedIndexChanged += new EventHandler(CboResultSet_SelectedIndexChanged);

            grpResultsGeneral.BackColor = Color.Transparent;
            grpResultsGeneral.Controls.Add(btnResultsModelOnly);
            grpResultsGeneral.Controls.Add(btnResultsDeformedShape);
            grpResultsGeneral.Controls.Add(btnResultsReactions);
            grpResultsGeneral.Location = new Point(420, 0);
            grpResultsGeneral.Name = "grpResultsGeneral";
            grpResultsGeneral.Size = new Size(160, 121);
            grpResultsGeneral.TabIndex = 2;
            grpResultsGeneral.Text = "General";

            btnResultsModelOnly.BackColor = Color.Transparent;
            btnResultsModelOnly.CommandId = "show.none";
            btnResultsModelOnly.IconName = "model";
            btnResultsModelOnly.Large = true;
            btnResultsModelOnly.Location = new Point(4, 15);
            btnResultsModelOnly.Name = "btnResultsModelOnly";
            btnResultsModelOnly.Size = new Size(51, 76);
            btnResultsModelOnly.TabIndex = 0;
            btnResultsModelOnly.Text = "Model";
            btnResultsModelOnly.ToolTipText = "Hide the results";

            btnResultsDeformedShape.BackColor = Color.Transparent;
            btnResultsDeformedShape.CommandId = "show.deformed";
            btnResultsDeformedShape.IconName = "deformed";
            btnResultsDeformedShape.Large = true;
            btnResultsDeformedShape.Location = new Point(57, 15);
            btnResultsDeformedShape.Name = "btnResultsDeformedShape";
            btnResultsDeformedShape.Size = new Size(70, 76);
            btnResultsDeformedShape.TabIndex = 1;
            btnResultsDeformedShape.Text = "Deformed";
            btnResultsDeformedShape.ToolTipText = "Deformed shape (scaled)";

            btnResultsReactions.BackColor = Color.Transparent;
            btnResultsReactions.CommandId = "show.reactions";
            btnResultsReactions.IconName = "reactions";
            btnResultsReactions.Large = true;
            btnResultsReactions.Location = new Point(306, 15);
            btnResultsReactions.Name = "btnResultsReactions";
            btnResultsReactions.Size = new Size(68, 76);
            btnResultsReactions.TabIndex = 2;
            btnResultsReactions.Text = "Reactions";
            btnResultsReactions.ToolTipText = "Support reactions";

            grpResultsShow.BackColor = Color.Transparent;
            grpResultsShow.Controls.Add(btnResultsAxialForceN);
            grpResultsShow.Controls.Add(btnResultsShearForceV);
            grpResultsShow.Controls.Add(btnResultsBendingMomentM);
            grpResultsShow.Controls.Add(pnlResultsOther);
            grpResultsShow.Location = new Point(262, 0);
            grpResultsShow.Name = "grpResultsShow";
            grpResultsShow.Size = new Size(380, 121);
            grpResultsShow.TabIndex = 3;
            grpResultsShow.Text = "Beams";

            btnResultsAxialForceN.BackColor = Color.Transparent;
            btnResultsAxialForceN.CommandId = "show.axial";
            btnResultsAxialForceN.IconName = "axial";
            btnResultsAxialForceN.Large = true;
            btnResultsAxialForceN.Location = new Point(129, 15);
            btnResultsAxialForceN.Name = "btnResultsAxialForceN";
            btnResultsAxialForceN.Size = new Size(54, 76);
            btnResultsAxialForceN.TabIndex = 0;
            btnResultsAxialForceN.Text = "N";
            btnResultsAxialForceN.ToolTipText = "Axial force diagram (+ tension)";

            btnResultsShearForceV.BackColor = Color.Transparent;
            btnResultsShearForceV.CommandId = "show.shear";
            btnResultsShearForceV.IconName = "shear";
            btnResultsShearForceV.Large = true;
            btnResultsShearForceV.Location = new Point(185, 15);
            btnResultsShearForceV.Name = "btnResultsShearForceV";
            btnResultsShearForceV.Size = new Size(56, 76);
            btnResultsShearForceV.TabIndex = 1;
            btnResultsShearForceV.Text = "Vy";
            btnResultsShearForceV.ToolTipText = "Shear force along local y";

            btnResultsBendingMomentM.BackColor = Color.Transparent;
            btnResultsBendingMomentM.CommandId = "show.moment";
            btnResultsBendingMomentM.IconName = "moment";
            btnResultsBendingMomentM.Large = true;
            btnResultsBendingMomentM.Location = new Point(243, 15);
            btnResultsBendingMomentM.Name = "btnResultsBendingMomentM";
            btnResultsBendingMomentM.Size = new Size(61, 76);
            btnResultsBendingMomentM.TabIndex = 2;
            btnResultsBendingMomentM.Text = "Mz";
            btnResultsBendingMomentM.ToolTipText = "Bending moment about local z (major axis), drawn on the tension side";

            pnlResultsOther.BackColor = Color.Transparent;
            pnlResultsOther.Controls.Add(lblResultsOther);
            pnlResultsOther.Controls.Add(cboResultsOther);
            pnlResultsOther.Location = new Point(380, 3);
            pnlResultsOther.Name = "pnlResultsOther";
            pnlResultsOther.Size = new Size(110, 65);
            pnlResultsOther.TabIndex = 3;

            lblResultsOther.AutoSize = true;
            lblResultsOther.Location = new Point(0, 7);
            lblResultsOther.Name = "lblResultsOther";
            lblResultsOther.Size = new Size(77, 15);
            lblResultsOther.TabIndex = 0;
            lblResultsOther.Text = "Other Forces";

            cboResultsOther.DropDownStyle = ComboBoxStyle.DropDownList;
            cboResultsOther.FormattingEnabled = true;
            cboResultsOther.Items.AddRange(new object[] { "Shear Vz", "Moment My", "Torsion T" });
            cboResultsOther.Location = new Point(0, 34);
            cboResultsOther.Name = "cboResultsOther";
            cboResultsOther.Size = new Size(105, 23);
            cboResultsOther.TabIndex = 1;
            cboResultsOther.SelectedIndexChanged += new EventHandler(CboResultsOther_SelectedIndexChanged);

            grpResultsShell.BackColor = Color.Transparent;
            grpResultsShell.Controls.Add(btnResultsShell0);
            grpResultsShell.Controls.Add(btnResultsShell1);
            grpResultsShell.Controls.Add(pnlResultsShellOther);
            grpResultsShell.Location = new Point(600, 0);
            grpResultsShell.Name = "grpResultsShell";
            grpResultsShell.Size = new Size(512, 121);
            grpResultsShell.TabIndex = 4;
            grpResultsShell.Text = "Shell";

            btnResultsShell0.BackColor = Color.Transparent;
            btnResultsShell0.CommandId = "shell.0";
            btnResultsShell0.IconName = "contour";
            btnResultsShell0.Large = true;
            btnResultsShell0.Location = new Point(4, 15);
            btnResultsShell0.Name = "btnResultsShell0";
            btnResultsShell0.Size = new Size(46, 76);
            btnResultsShell0.TabIndex = 0;
            btnResultsShell0.Text = "Mxx";
            btnResultsShell0.ToolTipText = "Shell bending moment Mxx (stresses in local x; + = tension on the +z face)";

            btnResultsShell1.BackColor = Color.Transparent;
            btnResultsShell1.CommandId = "shell.1";
            btnResultsShell1.IconName = "contour";
            btnResultsShell1.Large = true;
            btnResultsShell1.Location = new Point(52, 15);
            btnResultsShell1.Name = "btnResultsShell1";
            btnResultsShell1.Size = new Size(46, 76);
            btnResultsShell1.TabIndex = 1;
            btnResultsShell1.Text = "Myy";
            btnResultsShell1.ToolTipText = "Shell bending moment Myy (stresses in local y; + = tension on the +z face)";

            pnlResultsShellOther.BackColor = Color.Transparent;
            pnlResultsShellOther.Controls.Add(lblResultsShellOther);
            pnlResultsShellOther.Controls.Add(cboResultsShellOther);
            pnlResultsShellOther.Location = new Point(100, 3);
            pnlResultsShellOther.Name = "pnlResultsShellOther";
            pnlResultsShellOther.Size = new Size(110, 65);
            pnlResultsShellOther.TabIndex = 2;

            lblResultsShellOther.AutoSize = true;
            lblResultsShellOther.Location = new Point(0, 7);
            lblResultsShellOther.Name = "lblResultsShellOther";
            lblResultsShellOther.Size = new Size(77, 15);
            lblResultsShellOther.TabIndex = 0;
            lblResultsShellOther.Text = "Other Forces";

            cboResultsShellOther.DropDownStyle = ComboBoxStyle.DropDownList;
            cboResultsShellOther.DropDownWidth = 260;
            cboResultsShellOther.FormattingEnabled = true;
            cboResultsShellOther.Items.AddRange(new object[] { "Mxy", "Qx", "Qy", "Nxx", "Nyy", "Nxy", "σvM +z", "σvM −z" });
            cboResultsShellOther.Location = new Point(0, 34);
            cboResultsShellOther.Name = "cboResultsShellOther";
            cboResultsShellOther.Size = new Size(105, 23);
            cboResultsShellOther.TabIndex = 1;
            cboResultsShellOther.SelectedIndexChanged += new EventHandler(CboResultsShellOther_SelectedIndexChanged);

            grpResultsScale.BackColor = Color.Transparent;
            grpResultsScale.Controls.Add(btnResultsLarger);
            grpResultsScale.Controls.Add(btnResultsSmaller);
            grpResultsScale.Controls.Add(btnResultsAutomatic);
            grpResultsScale.Location = new Point(642, 0);
            grpResultsScale.Name = "grpResultsScale";
            grpResultsScale.Size = new Size(182, 121);
            grpResultsScale.TabIndex = 5;
            grpResultsScale.Text = "Scale";

            btnResultsLarger.BackColor = Color.Transparent;
            btnResultsLarger.CommandId = "scale.larger";
            btnResultsLarger.IconName = "larger";
            btnResultsLarger.Large = true;
            btnResultsLarger.Location = new Point(4, 15);
            btnResultsLarger.Name = "btnResultsLarger";
            btnResultsLarger.Size = new Size(50, 76);
            btnResultsLarger.TabIndex = 0;
            btnResultsLarger.Text = "Larger";
            btnResultsLarger.ToolTipText = "Larger: make the deformed shape / diagram larger";

            btnResultsSmaller.BackColor = Color.Transparent;
            btnResultsSmaller.CommandId = "scale.smaller";
            btnResultsSmaller.IconName = "smaller";
            btnResultsSmaller.Large = true;
            btnResultsSmaller.Location = new Point(56, 15);
            btnResultsSmaller.Name = "btnResultsSmaller";
            btnResultsSmaller.Size = new Size(52, 76);
            btnResultsSmaller.TabIndex = 1;
            btnResultsSmaller.Text = "Smaller";
            btnResultsSmaller.ToolTipText = "Smaller: make the deformed shape / diagram smaller";

            btnResultsAutomatic.BackColor = Color.Transparent;
            btnResultsAutomatic.CommandId = "scale.auto";
            btnResultsAutomatic.IconName = "autoscale";
            btnResultsAutomatic.Large = true;
            btnResultsAutomatic.Location = new Point(110, 15);
            btnResultsAutomatic.Name = "btnResultsAutomatic";
            btnResultsAutomatic.Size = new Size(66, 76);
            btnResultsAutomatic.TabIndex = 2;
            btnResultsAutomatic.Text = "Automatic";
            btnResultsAutomatic.ToolTipText = "Automatic: back to the automatic scale";

            grpResultsReport.BackColor = Color.Transparent;
            grpResultsReport.Controls.Add(btnResultsResultsTable);
            grpResultsReport.Controls.Add(btnResultsInfluence);
            grpResultsReport.Location = new Point(747, 0);
            grpResultsReport.Name = "grpResultsReport";
            grpResultsReport.Size = new Size(128, 121);
            grpResultsReport.TabIndex = 6;
            grpResultsReport.Text = "Report";

            btnResultsResultsTable.BackColor = Color.Transparent;
            btnResultsResultsTable.CommandId = "report";
            btnResultsResultsTable.IconName = "table";
            btnResultsResultsTable.Large = true;
            btnResultsResultsTable.Location = new Point(4, 15);
            btnResultsResultsTable.Name = "btnResultsResultsTable";
            btnResultsResultsTable.Size = new Size(50, 76);
            btnResultsResultsTable.TabIndex = 0;
            btnResultsResultsTable.Text = "Tables";
            btnResultsResultsTable.ToolTipText = "Displacements, reactions and member forces  (Ctrl+R)";

            btnResultsInfluence.BackColor = Color.Transparent;
            btnResultsInfluence.CommandId = "influence";
            btnResultsInfluence.IconName = "influence";
            btnResultsInfluence.Large = true;
            btnResultsInfluence.Location = new Point(56, 15);
            btnResultsInfluence.Name = "btnResultsInfluence";
            btnResultsInfluence.Size = new Size(66, 76);
            btnResultsInfluence.TabIndex = 1;
            btnResultsInfluence.Text = "Influence";
            btnResultsInfluence.ToolTipText = "Influence line of a reaction or a member force along the selected members (a chain), and the extreme effect of a moving vehicle";

            tabDesign.BackColor = Color.FromArgb(249, 250, 251);
            tabDesign.Controls.Add(grpDesignCode);
            tabDesign.Controls.Add(grpDesignCheck);
            tabDesign.Controls.Add(grpDesignSlabs);
            tabDesign.Controls.Add(grpDesignReport);
            tabDesign.Controls.Add(grpDesignPicture);
            tabDesign.Location = new Point(0, 28);
            tabDesign.Name = "tabDesign";
            tabDesign.Size = new Size(1284, 121);
            tabDesign.TabIndex = 10;
            tabDesign.Text = "Design";

            grpDesignCheck.BackColor = Color.Transparent;
            grpDesignCheck.Controls.Add(btnModifyGroups);
            grpDesignCheck.Controls.Add(btnDesignParams);
            grpDesignCheck.Controls.Add(btnDesignCombos);
            grpDesignCheck.Controls.Add(btnDesignRun);
            grpDesignCheck.Controls.Add(btnDesignShow);
            grpDesignCheck.Controls.Add(btnDesignService);
            grpDesignCheck.Controls.Add(btnDesignSpans);
            grpDesignCheck.Controls.Add(btnDesignAutoSize);
            grpDesignCheck.Location = new Point(2, 0);
            grpDesignCheck.Name = "grpDesignCheck";
            grpDesignCheck.Size = new Size(552, 121);
            grpDesignCheck.TabIndex = 1;
            grpDesignCheck.Text = "Check";

            btnModifyGroups.BackColor = Color.Transparent;
            btnModifyGroups.CommandId = "groups";
            btnModifyGroups.IconName = "groups";
            btnModifyGroups.Large = true;
            btnModifyGroups.Location = new Point(4, 15);
            btnModifyGroups.Name = "btnModifyGroups";
            btnModifyGroups.Size = new Size(55, 76);
            btnModifyGroups.TabIndex = 0;
            btnModifyGroups.Text = "Groups";
            btnModifyGroups.ToolTipText = "Member groups: put the selected members in a named group, select a whole group, rename or delete groups";

            btnDesignParams.BackColor = Color.Transparent;
            btnDesignParams.CommandId = "design.params";
            btnDesignParams.IconName = "designparams";
            btnDesignParams.Large = true;
            btnDesignParams.Location = new Point(61, 15);
            btnDesignParams.Name = "btnDesignParams";
            btnDesignParams.Size = new Size(76, 76);
            btnDesignParams.TabIndex = 1;
            btnDesignParams.Text = "Parameters";
            btnDesignParams.ToolTipText = "Kx, Ky, unbraced lengths, Cb, Cm, deflection limits and role for every member";

            btnDesignRun.BackColor = Color.Transparent;
            btnDesignRun.CommandId = "design.run";
            btnDesignRun.IconName = "design";
            btnDesignRun.Large = true;
            btnDesignRun.Location = new Point(233, 15);
            btnDesignRun.Name = "btnDesignRun";
            btnDesignRun.Size = new Size(50, 76);
            btnDesignRun.TabIndex = 3;
            btnDesignRun.Text = "Check";
            btnDesignRun.ToolTipText = "Check every member, slab and wall (AISC 360-22 or ECP 205-2026, ADM 2020, NDS 2024, ACI 318-25). After changes of design parameters, material strengths or sections it uses the last design analysis; after other changes run the analysis (F5) first  (F6)";

            btnDesignShow.BackColor = Color.Transparent;
            btnDesignShow.CommandId = "show.design";
            btnDesignShow.IconName = "utilization";
            btnDesignShow.Large = true;
            btnDesignShow.Location = new Point(285, 15);
            btnDesignShow.Name = "btnDesignShow";
            btnDesignShow.Size = new Size(50, 76);
            btnDesignShow.TabIndex = 5;
            btnDesignShow.Text = "Ratios";
            btnDesignShow.ToolTipText = "Colour the members by their strength ratio (deflection: Serviceability)";

            btnDesignService.BackColor = Color.Transparent;
            btnDesignService.CommandId = "show.service";
            btnDesignService.IconName = "deformed";
            btnDesignService.Large = true;
            btnDesignService.Location = new Point(337, 15);
            btnDesignService.Name = "btnDesignService";
            btnDesignService.Size = new Size(74, 76);
            btnDesignService.TabIndex = 7;
            btnDesignService.Text = "Serviceability";
            btnDesignService.ToolTipText = "Colour the members by their deflection ratio under the service combinations (L/limit)";

            btnDesignSpans.BackColor = Color.Transparent;
            btnDesignSpans.CommandId = "toggle.defspans";
            btnDesignSpans.IconName = "divide";
            btnDesignSpans.Large = true;
            btnDesignSpans.Location = new Point(413, 15);
            btnDesignSpans.Name = "btnDesignSpans";
            btnDesignSpans.Size = new Size(68, 76);
            btnDesignSpans.TabIndex = 8;
            btnDesignSpans.Text = "Deflection Spans";
            btnDesignSpans.ToolTipText = "Show the deflection span of every member / segment as the deflection check takes it (length; cantilevers in orange)";

            btnDesignAutoSize.BackColor = Color.Transparent;
            btnDesignAutoSize.CommandId = "design.autosize";
            btnDesignAutoSize.IconName = "autosize";
            btnDesignAutoSize.Large = true;
            btnDesignAutoSize.Location = new Point(483, 15);
            btnDesignAutoSize.Name = "btnDesignAutoSize";
            btnDesignAutoSize.Size = new Size(67, 76);
            btnDesignAutoSize.TabIndex = 6;
            btnDesignAutoSize.Text = "Auto Size";
            btnDesignAutoSize.ToolTipText = "Choose the lightest library section that passes every check, for each member group (members without a group one by one)";

            btnDesignCombos.BackColor = Color.Transparent;
            btnDesignCombos.CommandId = "design.combos";
            btnDesignCombos.IconName = "designcombos";
            btnDesignCombos.Large = true;
            btnDesignCombos.Location = new Point(139, 15);
            btnDesignCombos.Name = "btnDesignCombos";
            btnDesignCombos.Size = new Size(92, 76);
            btnDesignCombos.TabIndex = 2;
            btnDesignCombos.Text = "Combinations";
            btnDesignCombos.ToolTipText = "Design load combinations: choose which strength and service combinations the design (Check, Auto-size) uses";

            grpDesignCode.BackColor = Color.Transparent;
            grpDesignCode.Controls.Add(btnDesignCodes);
            grpDesignCode.Location = new Point(2, 0);
            grpDesignCode.Name = "grpDesignCode";
            grpDesignCode.Size = new Size(63, 121);
            grpDesignCode.TabIndex = 0;
            grpDesignCode.Text = "Code";

            btnDesignCodes.BackColor = Color.Transparent;
            btnDesignCodes.CommandId = "design.codes";
            btnDesignCodes.IconName = "designcodes";
            btnDesignCodes.Large = true;
            btnDesignCodes.Location = new Point(4, 15);
            btnDesignCodes.Name = "btnDesignCodes";
            btnDesignCodes.Size = new Size(55, 76);
            btnDesignCodes.TabIndex = 0;
            btnDesignCodes.Text = "Codes";
            btnDesignCodes.ToolTipText = "Design codes of the Model: steel (AISC 360-22 or ECP 205-2026), aluminum, timber and concrete";

            grpDesignSlabs.BackColor = Color.Transparent;
            grpDesignSlabs.Controls.Add(pnlDesignSlabs);
            grpDesignSlabs.Location = new Point(318, 0);
            grpDesignSlabs.Name = "grpDesignSlabs";
            grpDesignSlabs.Size = new Size(232, 121);
            grpDesignSlabs.TabIndex = 2;
            grpDesignSlabs.Text = "Areas";

            pnlDesignSlabs.BackColor = Color.Transparent;
            pnlDesignSlabs.Controls.Add(lblDesignSlabs);
            pnlDesignSlabs.Controls.Add(cboDesignSlabs);
            pnlDesignSlabs.Location = new Point(4, 3);
            pnlDesignSlabs.Name = "pnlDesignSlabs";
            pnlDesignSlabs.Size = new Size(224, 75);
            pnlDesignSlabs.TabIndex = 0;

            lblDesignSlabs.AutoSize = true;
            lblDesignSlabs.Location = new Point(0, 8);
            lblDesignSlabs.Name = "lblDesignSlabs";
            lblDesignSlabs.Size = new Size(150, 15);
            lblDesignSlabs.TabIndex = 0;
            lblDesignSlabs.Text = "Show in Areas";

            cboDesignSlabs.DropDownStyle = ComboBoxStyle.DropDownList;
            cboDesignSlabs.DropDownWidth = 260;
            cboDesignSlabs.FormattingEnabled = true;
            cboDesignSlabs.DrawMode = DrawMode.OwnerDrawFixed;
            cboDesignSlabs.Items.AddRange(new object[] { "Design Ratio" });
            cboDesignSlabs.Location = new Point(0, 35);
            cboDesignSlabs.Name = "cboDesignSlabs";
            cboDesignSlabs.Size = new Size(220, 23);
            cboDesignSlabs.TabIndex = 1;
            cboDesignSlabs.SelectedIndexChanged += new EventHandler(CboDesignSlabs_SelectedIndexChanged);
            cboDesignSlabs.DrawItem += new DrawItemEventHandler(CboDesignSlabs_DrawItem);
            cboDesignSlabs.DropDownClosed += new EventHandler(CboDesignSlabs_DropDownClosed);

            grpDesignReport.BackColor = Color.Transparent;
            grpDesignReport.Controls.Add(btnDesignReport);
            grpDesignReport.Controls.Add(btnDesignMemberSheet);
            grpDesignReport.Controls.Add(btnDesignBasePlates);
            grpDesignReport.Controls.Add(btnDesignConnections);
            grpDesignReport.Location = new Point(282, 0);
            grpDesignReport.Name = "grpDesignReport";
            grpDesignReport.Size = new Size(272, 121);
            grpDesignReport.TabIndex = 2;
            grpDesignReport.Text = "Report";

            btnDesignReport.BackColor = Color.Transparent;
            btnDesignReport.CommandId = "design.report";
            btnDesignReport.IconName = "designreport";
            btnDesignReport.Large = true;
            btnDesignReport.Location = new Point(4, 15);
            btnDesignReport.Name = "btnDesignReport";
            btnDesignReport.Size = new Size(52, 76);
            btnDesignReport.TabIndex = 0;
            btnDesignReport.Text = "Report";
            btnDesignReport.ToolTipText = "Write the HTML design report with pictures and open it in the browser";

            btnDesignMemberSheet.BackColor = Color.Transparent;
            btnDesignMemberSheet.CommandId = "design.membersheet";
            btnDesignMemberSheet.IconName = "membersheet";
            btnDesignMemberSheet.Large = true;
            btnDesignMemberSheet.Location = new Point(58, 15);
            btnDesignMemberSheet.Name = "btnDesignMemberSheet";
            btnDesignMemberSheet.Size = new Size(66, 76);
            btnDesignMemberSheet.TabIndex = 1;
            btnDesignMemberSheet.Text = "Member Sheet";
            btnDesignMemberSheet.ToolTipText = "Member sheet of the selected member (or the base plate sheet of the selected node): details, section and material, design parameters, result diagrams and the detailed design";

            btnDesignBasePlates.BackColor = Color.Transparent;
            btnDesignBasePlates.CommandId = "design.baseplates";
            btnDesignBasePlates.IconName = "baseplate";
            btnDesignBasePlates.Large = true;
            btnDesignBasePlates.Location = new Point(126, 15);
            btnDesignBasePlates.Name = "btnDesignBasePlates";
            btnDesignBasePlates.Size = new Size(66, 76);
            btnDesignBasePlates.TabIndex = 2;
            btnDesignBasePlates.Text = "Base Plates";
            btnDesignBasePlates.ToolTipText = "Column base plates at the supports: plate, anchor rods, concrete bearing and weld (AISC 360-22 / ECP 205 with AISC Design Guide 1)";

            btnDesignConnections.BackColor = Color.Transparent;
            btnDesignConnections.CommandId = "design.connections";
            btnDesignConnections.IconName = "connection";
            btnDesignConnections.Large = true;
            btnDesignConnections.Location = new Point(194, 15);
            btnDesignConnections.Name = "btnDesignConnections";
            btnDesignConnections.Size = new Size(74, 76);
            btnDesignConnections.TabIndex = 3;
            btnDesignConnections.Text = "Connections";
            btnDesignConnections.ToolTipText = "Connections: beam to column (double angles, shear tab, shear end plate, moment end plate) and braces (gusset to a beam or column; AISC 360-22)";

            grpDesignPicture.BackColor = Color.Transparent;
            grpDesignPicture.Controls.Add(btnDesignSnapCopy);
            grpDesignPicture.Controls.Add(btnDesignSnapSave);
            grpDesignPicture.Location = new Point(344, 0);
            grpDesignPicture.Name = "grpDesignPicture";
            grpDesignPicture.Size = new Size(77, 121);
            grpDesignPicture.TabIndex = 3;
            grpDesignPicture.Text = "Picture";

            btnDesignSnapCopy.BackColor = Color.Transparent;
            btnDesignSnapCopy.CommandId = "snapshot.copy";
            btnDesignSnapCopy.IconName = "snapshot";
            btnDesignSnapCopy.Location = new Point(4, 3);
            btnDesignSnapCopy.Name = "btnDesignSnapCopy";
            btnDesignSnapCopy.Size = new Size(67, 22);
            btnDesignSnapCopy.TabIndex = 0;
            btnDesignSnapCopy.Text = "Copy";
            btnDesignSnapCopy.ToolTipText = "Copy a picture of the Model to the clipboard  (Ctrl+Shift+C)";

            btnDesignSnapSave.BackColor = Color.Transparent;
            btnDesignSnapSave.CommandId = "snapshot.save";
            btnDesignSnapSave.IconName = "savepicture";
            btnDesignSnapSave.Location = new Point(4, 28);
            btnDesignSnapSave.Name = "btnDesignSnapSave";
            btnDesignSnapSave.Size = new Size(67, 22);
            btnDesignSnapSave.TabIndex = 1;
            btnDesignSnapSave.Text = "Save";
            btnDesignSnapSave.ToolTipText = "Save a picture of the Model as PNG / JPEG / BMP";

            tabView.BackColor = Color.FromArgb(249, 250, 251);
            tabView.Controls.Add(grpViewDisplay);
            tabView.Controls.Add(grpViewText);
            tabView.Controls.Add(grpViewPicture);
            tabView.Controls.Add(grpViewRibbon);
            tabView.Location = new Point(0, 28);
            tabView.Name = "tabView";
            tabView.Size = new Size(1284, 121);
            tabView.TabIndex = 11;
            tabView.Text = "Annotate";

            grpViewDisplay.BackColor = Color.Transparent;
            grpViewDisplay.Controls.Add(btnViewGrid);
            grpViewDisplay.Controls.Add(btnViewNodeIDs);
            grpViewDisplay.Controls.Add(btnViewMemberIDs);
            grpViewDisplay.Controls.Add(btnViewExtruded);
            grpViewDisplay.Controls.Add(btnViewSectionNames);
            grpViewDisplay.Controls.Add(btnViewMaterialNames);
            grpViewDisplay.Controls.Add(btnViewLoads);
            grpViewDisplay.Controls.Add(btnViewMesh);
            grpViewDisplay.Controls.Add(btnViewLocalAxes);
            grpViewDisplay.Controls.Add(btnViewMemberLabels);
            grpViewDisplay.Location = new Point(127, 0);
            grpViewDisplay.Name = "grpViewDisplay";
            grpViewDisplay.Size = new Size(553, 121);
            grpViewDisplay.TabIndex = 0;
            grpViewDisplay.Text = "Display";

            btnViewGrid.BackColor = Color.Transparent;
            btnViewGrid.CommandId = "toggle.grid";
            btnViewGrid.IconName = "disp.grid";
            btnViewGrid.Large = true;
            btnViewGrid.Location = new Point(4, 15);
            btnViewGrid.Name = "btnViewGrid";
            btnViewGrid.Size = new Size(46, 76);
            btnViewGrid.TabIndex = 0;
            btnViewGrid.Text = "Grid";
            btnViewGrid.ToolTipText = "Grid: show the grid of the work plane  (G)";

            btnViewNodeIDs.BackColor = Color.Transparent;
            btnViewNodeIDs.CommandId = "toggle.nodeids";
            btnViewNodeIDs.IconName = "disp.nodeids";
            btnViewNodeIDs.Large = true;
            btnViewNodeIDs.Location = new Point(52, 15);
            btnViewNodeIDs.Name = "btnViewNodeIDs";
            btnViewNodeIDs.Size = new Size(46, 76);
            btnViewNodeIDs.TabIndex = 1;
            btnViewNodeIDs.Text = "Nodes";
            btnViewNodeIDs.ToolTipText = "Node IDs: show node numbers";

            btnViewMemberIDs.BackColor = Color.Transparent;
            btnViewMemberIDs.CommandId = "toggle.memberids";
            btnViewMemberIDs.IconName = "disp.memberids";
            btnViewMemberIDs.Large = true;
            btnViewMemberIDs.Location = new Point(100, 15);
            btnViewMemberIDs.Name = "btnViewMemberIDs";
            btnViewMemberIDs.Size = new Size(52, 76);
            btnViewMemberIDs.TabIndex = 2;
            btnViewMemberIDs.Text = "Members";
            btnViewMemberIDs.ToolTipText = "Member IDs: show member numbers";

            btnViewExtruded.BackColor = Color.Transparent;
            btnViewExtruded.CommandId = "toggle.extruded";
            btnViewExtruded.IconName = "disp.extruded";
            btnViewExtruded.Large = true;
            btnViewExtruded.Location = new Point(154, 15);
            btnViewExtruded.Name = "btnViewExtruded";
            btnViewExtruded.Size = new Size(66, 76);
            btnViewExtruded.TabIndex = 3;
            btnViewExtruded.Text = "Extrude";
            btnViewExtruded.ToolTipText = "Extruded: draw members at the true depth of their section (flanges, walls)";

            btnViewSectionNames.BackColor = Color.Transparent;
            btnViewSectionNames.CommandId = "toggle.secnames";
            btnViewSectionNames.IconName = "disp.secname";
            btnViewSectionNames.Large = true;
            btnViewSectionNames.Location = new Point(222, 15);
            btnViewSectionNames.Name = "btnViewSectionNames";
            btnViewSectionNames.Size = new Size(59, 76);
            btnViewSectionNames.TabIndex = 4;
            btnViewSectionNames.Text = "Sections";
            btnViewSectionNames.ToolTipText = "Section names: write the section name along each member";

            btnViewMaterialNames.BackColor = Color.Transparent;
            btnViewMaterialNames.CommandId = "toggle.matnames";
            btnViewMaterialNames.IconName = "disp.matname";
            btnViewMaterialNames.Large = true;
            btnViewMaterialNames.Location = new Point(283, 15);
            btnViewMaterialNames.Name = "btnViewMaterialNames";
            btnViewMaterialNames.Size = new Size(66, 76);
            btnViewMaterialNames.TabIndex = 5;
            btnViewMaterialNames.Text = "Materials";
            btnViewMaterialNames.ToolTipText = "Material names: write the material name along each member";

            btnViewLoads.BackColor = Color.Transparent;
            btnViewLoads.CommandId = "toggle.loads";
            btnViewLoads.IconName = "disp.loads";
            btnViewLoads.Large = true;
            btnViewLoads.Location = new Point(351, 15);
            btnViewLoads.Name = "btnViewLoads";
            btnViewLoads.Size = new Size(46, 76);
            btnViewLoads.TabIndex = 6;
            btnViewLoads.Text = "Loads";
            btnViewLoads.ToolTipText = "Loads: show or hide the loads of the active load case (supports stay visible)";

            btnViewMesh.BackColor = Color.Transparent;
            btnViewMesh.CommandId = "toggle.mesh";
            btnViewMesh.IconName = "disp.mesh";
            btnViewMesh.Large = true;
            btnViewMesh.Location = new Point(399, 15);
            btnViewMesh.Name = "btnViewMesh";
            btnViewMesh.Size = new Size(46, 76);
            btnViewMesh.TabIndex = 7;
            btnViewMesh.Text = "Mesh";
            btnViewMesh.ToolTipText = "Mesh: show the internal shell mesh on the areas (and the divisions of the beams that follow it)";

            btnViewLocalAxes.BackColor = Color.Transparent;
            btnViewLocalAxes.CommandId = "toggle.localaxes";
            btnViewLocalAxes.IconName = "disp.localaxes";
            btnViewLocalAxes.Large = true;
            btnViewLocalAxes.Location = new Point(447, 15);
            btnViewLocalAxes.Name = "btnViewLocalAxes";
            btnViewLocalAxes.Size = new Size(46, 76);
            btnViewLocalAxes.TabIndex = 8;
            btnViewLocalAxes.Text = "Local";
            btnViewLocalAxes.ToolTipText = "Local axes: show the local axes of the members (x red, y green, z blue)";

            btnViewMemberLabels.BackColor = Color.Transparent;
            btnViewMemberLabels.CommandId = "labels.member";
            btnViewMemberLabels.IconName = "disp.secname";
            btnViewMemberLabels.Large = true;
            btnViewMemberLabels.Location = new Point(495, 15);
            btnViewMemberLabels.Name = "btnViewMemberLabels";
            btnViewMemberLabels.Size = new Size(52, 76);
            btnViewMemberLabels.TabIndex = 9;
            btnViewMemberLabels.Text = "Member Labels";
            btnViewMemberLabels.ToolTipText = "Member labels: write the element kind, design role, section, angle β, internal elements or group on every member (None or Esc hides them)";

            grpViewText.BackColor = Color.Transparent;
            grpViewText.Controls.Add(btnViewTextLarger);
            grpViewText.Controls.Add(btnViewTextSmaller);
            grpViewText.Controls.Add(btnViewResultValues);
            grpViewText.Controls.Add(btnViewUndeformed);
            grpViewText.Controls.Add(btnViewShellAverage);
            grpViewText.Controls.Add(btnViewRigidZones);
            grpViewText.Location = new Point(643, 0);
            grpViewText.Name = "grpViewText";
            grpViewText.Size = new Size(248, 121);
            grpViewText.TabIndex = 1;
            grpViewText.Text = "Text & Results";

            btnViewTextLarger.BackColor = Color.Transparent;
            btnViewTextLarger.CommandId = "text.larger";
            btnViewTextLarger.IconName = "disp.textup";
            btnViewTextLarger.Large = true;
            btnViewTextLarger.Location = new Point(4, 15);
            btnViewTextLarger.Name = "btnViewTextLarger";
            btnViewTextLarger.Size = new Size(46, 76);
            btnViewTextLarger.TabIndex = 0;
            btnViewTextLarger.Text = "Larger";
            btnViewTextLarger.ToolTipText = "Larger text: node and member numbers and result values";

            btnViewTextSmaller.BackColor = Color.Transparent;
            btnViewTextSmaller.CommandId = "text.smaller";
            btnViewTextSmaller.IconName = "disp.textdown";
            btnViewTextSmaller.Large = true;
            btnViewTextSmaller.Location = new Point(52, 15);
            btnViewTextSmaller.Name = "btnViewTextSmaller";
            btnViewTextSmaller.Size = new Size(46, 76);
            btnViewTextSmaller.TabIndex = 1;
            btnViewTextSmaller.Text = "Smaller";
            btnViewTextSmaller.ToolTipText = "Smaller text: node and member numbers and result values";

            btnViewResultValues.BackColor = Color.Transparent;
            btnViewResultValues.CommandId = "toggle.resultvalues";
            btnViewResultValues.IconName = "disp.values";
            btnViewResultValues.Large = true;
            btnViewResultValues.Location = new Point(100, 15);
            btnViewResultValues.Name = "btnViewResultValues";
            btnViewResultValues.Size = new Size(46, 76);
            btnViewResultValues.TabIndex = 2;
            btnViewResultValues.Text = "Values";
            btnViewResultValues.ToolTipText = "Values: show or hide the numbers on the result diagrams";

            btnViewUndeformed.BackColor = Color.Transparent;
            btnViewUndeformed.CommandId = "toggle.undeformed";
            btnViewUndeformed.IconName = "disp.undeformed";
            btnViewUndeformed.Large = true;
            btnViewUndeformed.Location = new Point(148, 15);
            btnViewUndeformed.Name = "btnViewUndeformed";
            btnViewUndeformed.Size = new Size(46, 76);
            btnViewUndeformed.TabIndex = 3;
            btnViewUndeformed.Text = "Undeformed";
            btnViewUndeformed.ToolTipText = "Undeformed: show or hide the Model drawn under the results";

            btnViewShellAverage.BackColor = Color.Transparent;
            btnViewShellAverage.CommandId = "toggle.shellaverage";
            btnViewShellAverage.IconName = "disp.shellaverage";
            btnViewShellAverage.Large = true;
            btnViewShellAverage.Location = new Point(196, 15);
            btnViewShellAverage.Name = "btnViewShellAverage";
            btnViewShellAverage.Size = new Size(46, 76);
            btnViewShellAverage.TabIndex = 4;
            btnViewShellAverage.Text = "Average";
            btnViewShellAverage.ToolTipText = "Average: the force diagrams of beams along a shell area are drawn with the average of the two values at each shell mesh node (off = the steps as analysed)";

            btnViewRigidZones.BackColor = Color.Transparent;
            btnViewRigidZones.CommandId = "toggle.rigidzones";
            btnViewRigidZones.IconName = "disp.rigidzones";
            btnViewRigidZones.Large = true;
            btnViewRigidZones.Location = new Point(244, 15);
            btnViewRigidZones.Name = "btnViewRigidZones";
            btnViewRigidZones.Size = new Size(50, 76);
            btnViewRigidZones.TabIndex = 5;
            btnViewRigidZones.Text = "Hide Offsets";
            btnViewRigidZones.ToolTipText = "Hide Offsets: the force diagrams leave out the member end offsets / rigid zones (the joint panel) and start at the face of the support, where the design checks the member (off = drawn from node to node)";

            grpViewPicture.BackColor = Color.Transparent;
            grpViewPicture.Controls.Add(btnViewSnapCopy);
        }
    }
}
