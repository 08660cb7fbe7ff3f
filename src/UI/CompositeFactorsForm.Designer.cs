using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.UI;

public partial class CompositeFactorsForm : Form
{
    // ---- Fields — created by the InitializeComponent below ------------------------

    private Label lblName, lblCriterion;
    private Label hdrStrength, hdrMode, hdrPhi, hdrOmega;
    private Label lblFibreTension, lblFibreCompression, lblMatrix, lblShear, lblInterlaminar;
    private Label hdrTime, lblPermanent, lblVariable, lblShortTerm;
    private Label hdrEnv, lblFibre, lblMatrixEnv;
    private TextBox txtPhiFibreTension, txtOmegaFibreTension;
    private TextBox txtPhiFibreCompression, txtOmegaFibreCompression;
    private TextBox txtPhiMatrix, txtOmegaMatrix, txtPhiShear, txtOmegaShear, txtPhiInterlaminar, txtOmegaInterlaminar;
    private TextBox txtLambdaPermanent, txtLambdaVariable, txtLambdaShortTerm;
    private TextBox txtEnvFibre, txtEnvMatrixEnv;
    private TextBox txtName;
    private ComboBox cboCriterion;
    private Label errorLabel, noteLabel;
    private Button btnOk, btnCancel;
    private ToolTip tips;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.tips = new System.Windows.Forms.ToolTip(this.components);
        this.lblName = new System.Windows.Forms.Label();
        this.txtName = new System.Windows.Forms.TextBox();
        this.lblCriterion = new System.Windows.Forms.Label();
        this.cboCriterion = new System.Windows.Forms.ComboBox();
        this.hdrStrength = new System.Windows.Forms.Label();
        this.hdrMode = new System.Windows.Forms.Label();
        this.hdrPhi = new System.Windows.Forms.Label();
        this.hdrOmega = new System.Windows.Forms.Label();
        this.lblFibreTension = new System.Windows.Forms.Label();
        this.txtPhiFibreTension = new System.Windows.Forms.TextBox();
        this.txtOmegaFibreTension = new System.Windows.Forms.TextBox();
        this.lblFibreCompression = new System.Windows.Forms.Label();
        this.txtPhiFibreCompression = new System.Windows.Forms.TextBox();
        this.txtOmegaFibreCompression = new System.Windows.Forms.TextBox();
        this.lblMatrix = new System.Windows.Forms.Label();
        this.txtPhiMatrix = new System.Windows.Forms.TextBox();
        this.txtOmegaMatrix = new System.Windows.Forms.TextBox();
        this.lblShear = new System.Windows.Forms.Label();
        this.txtPhiShear = new System.Windows.Forms.TextBox();
        this.txtOmegaShear = new System.Windows.Forms.TextBox();
        this.lblInterlaminar = new System.Windows.Forms.Label();
        this.txtPhiInterlaminar = new System.Windows.Forms.TextBox();
        this.txtOmegaInterlaminar = new System.Windows.Forms.TextBox();
        this.hdrTime = new System.Windows.Forms.Label();
        this.lblPermanent = new System.Windows.Forms.Label();
        this.txtLambdaPermanent = new System.Windows.Forms.TextBox();
        this.lblVariable = new System.Windows.Forms.Label();
        this.txtLambdaVariable = new System.Windows.Forms.TextBox();
        this.lblShortTerm = new System.Windows.Forms.Label();
        this.txtLambdaShortTerm = new System.Windows.Forms.TextBox();
        this.hdrEnv = new System.Windows.Forms.Label();
        this.lblFibre = new System.Windows.Forms.Label();
        this.txtEnvFibre = new System.Windows.Forms.TextBox();
        this.lblMatrixEnv = new System.Windows.Forms.Label();
        this.txtEnvMatrixEnv = new System.Windows.Forms.TextBox();
        this.errorLabel = new System.Windows.Forms.Label();
        this.noteLabel = new System.Windows.Forms.Label();
        this.btnOk = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // lblName
        // 
        this.lblName.Name = "lblName";
        this.lblName.Location = new System.Drawing.Point(12, 12);
        this.lblName.Size = new System.Drawing.Size(110, 20);
        this.lblName.Text = "Factor Set";
        this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.tips.SetToolTip(this.lblName, "The name of this set of factors, printed in the design report (e.g. the standard or the project specification).");
        // 
        // txtName
        // 
        this.txtName.Name = "txtName";
        this.txtName.Location = new System.Drawing.Point(130, 12);
        this.txtName.Size = new System.Drawing.Size(378, 23);
        this.txtName.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtName.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtName, "The name of this set of factors, printed in the design report (e.g. ASCE/SEI 74-23, Project Specification).");
        // 
        // lblCriterion
        // 
        this.lblCriterion.Name = "lblCriterion";
        this.lblCriterion.Location = new System.Drawing.Point(12, 42);
        this.lblCriterion.Size = new System.Drawing.Size(110, 20);
        this.lblCriterion.Text = "Failure Criterion";
        this.lblCriterion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.tips.SetToolTip(this.lblCriterion, "How the ply stresses are checked against the design strengths.");
        // 
        // cboCriterion
        // 
        this.cboCriterion.Name = "cboCriterion";
        this.cboCriterion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboCriterion.Location = new System.Drawing.Point(130, 42);
        this.cboCriterion.Size = new System.Drawing.Size(378, 23);
        this.cboCriterion.Items.AddRange(new object[] { "Hashin (fibre and matrix modes)", "Tsai–Wu (interaction)", "Maximum Stress (no interaction)" });
        this.cboCriterion.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.cboCriterion, "Hashin: fibre and matrix failure separately, in tension and compression – shows why a ply fails. Tsai–Wu: one quadratic interaction of all stresses. Maximum Stress: each stress against its own strength.");
        // 
        // hdrStrength
        // 
        this.hdrStrength.Name = "hdrStrength";
        this.hdrStrength.Location = new System.Drawing.Point(12, 78);
        this.hdrStrength.Size = new System.Drawing.Size(300, 20);
        this.hdrStrength.Text = "Strength Factors";
        this.hdrStrength.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.hdrStrength.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        // 
        // hdrMode
        // 
        this.hdrMode.Name = "hdrMode";
        this.hdrMode.Location = new System.Drawing.Point(12, 100);
        this.hdrMode.Size = new System.Drawing.Size(230, 20);
        this.hdrMode.Text = "Failure Mode (Strength)";
        this.hdrMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.tips.SetToolTip(this.hdrMode, "The ply strength each pair of factors applies to.");
        // 
        // hdrPhi
        // 
        this.hdrPhi.Name = "hdrPhi";
        this.hdrPhi.Location = new System.Drawing.Point(250, 100);
        this.hdrPhi.Size = new System.Drawing.Size(90, 20);
        this.hdrPhi.Text = "φ (LRFD)";
        this.hdrPhi.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.tips.SetToolTip(this.hdrPhi, "Resistance factor, used with the strength combinations: Rd = φ·λ·C·Rk.");
        // 
        // hdrOmega
        // 
        this.hdrOmega.Name = "hdrOmega";
        this.hdrOmega.Location = new System.Drawing.Point(370, 100);
        this.hdrOmega.Size = new System.Drawing.Size(90, 20);
        this.hdrOmega.Text = "Ω (ASD)";
        this.hdrOmega.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.tips.SetToolTip(this.hdrOmega, "Safety factor, used with the allowable combinations: Ra = λ·C·Rk/Ω.");
        // 
        // lblFibreTension
        // 
        this.lblFibreTension.Name = "lblFibreTension";
        this.lblFibreTension.Location = new System.Drawing.Point(12, 124);
        this.lblFibreTension.Size = new System.Drawing.Size(230, 20);
        this.lblFibreTension.Text = "Fibre Tension (Xt)";
        this.lblFibreTension.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtPhiFibreTension
        // 
        this.txtPhiFibreTension.Name = "txtPhiFibreTension";
        this.txtPhiFibreTension.Location = new System.Drawing.Point(250, 124);
        this.txtPhiFibreTension.Size = new System.Drawing.Size(90, 23);
        this.txtPhiFibreTension.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtPhiFibreTension.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtPhiFibreTension, "φ for tension along the fibres (LRFD). From the project's standard, e.g. ASCE/SEI 74-23; 1.0 = no reduction.");
        // 
        // txtOmegaFibreTension
        // 
        this.txtOmegaFibreTension.Name = "txtOmegaFibreTension";
        this.txtOmegaFibreTension.Location = new System.Drawing.Point(370, 124);
        this.txtOmegaFibreTension.Size = new System.Drawing.Size(90, 23);
        this.txtOmegaFibreTension.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtOmegaFibreTension.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtOmegaFibreTension, "Ω for tension along the fibres (ASD). From the project's specification or the supplier's design manual; 1.0 = no margin.");
        // 
        // lblFibreCompression
        // 
        this.lblFibreCompression.Name = "lblFibreCompression";
        this.lblFibreCompression.Location = new System.Drawing.Point(12, 152);
        this.lblFibreCompression.Size = new System.Drawing.Size(230, 20);
        this.lblFibreCompression.Text = "Fibre Compression (Xc)";
        this.lblFibreCompression.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtPhiFibreCompression
        // 
        this.txtPhiFibreCompression.Name = "txtPhiFibreCompression";
        this.txtPhiFibreCompression.Location = new System.Drawing.Point(250, 152);
        this.txtPhiFibreCompression.Size = new System.Drawing.Size(90, 23);
        this.txtPhiFibreCompression.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtPhiFibreCompression.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtPhiFibreCompression, "φ for compression along the fibres (LRFD). From the project's standard, e.g. ASCE/SEI 74-23; 1.0 = no reduction.");
        // 
        // txtOmegaFibreCompression
        // 
        this.txtOmegaFibreCompression.Name = "txtOmegaFibreCompression";
        this.txtOmegaFibreCompression.Location = new System.Drawing.Point(370, 152);
        this.txtOmegaFibreCompression.Size = new System.Drawing.Size(90, 23);
        this.txtOmegaFibreCompression.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtOmegaFibreCompression.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtOmegaFibreCompression, "Ω for compression along the fibres (ASD). From the project's specification or the supplier's design manual; 1.0 = no margin.");
        // 
        // lblMatrix
        // 
        this.lblMatrix.Name = "lblMatrix";
        this.lblMatrix.Location = new System.Drawing.Point(12, 180);
        this.lblMatrix.Size = new System.Drawing.Size(230, 20);
        this.lblMatrix.Text = "Matrix (Yt, Yc)";
        this.lblMatrix.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtPhiMatrix
        // 
        this.txtPhiMatrix.Name = "txtPhiMatrix";
        this.txtPhiMatrix.Location = new System.Drawing.Point(250, 180);
        this.txtPhiMatrix.Size = new System.Drawing.Size(90, 23);
        this.txtPhiMatrix.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtPhiMatrix.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtPhiMatrix, "φ for tension and compression across the fibres (LRFD). From the project's standard, e.g. ASCE/SEI 74-23; 1.0 = no reduction.");
        // 
        // txtOmegaMatrix
        // 
        this.txtOmegaMatrix.Name = "txtOmegaMatrix";
        this.txtOmegaMatrix.Location = new System.Drawing.Point(370, 180);
        this.txtOmegaMatrix.Size = new System.Drawing.Size(90, 23);
        this.txtOmegaMatrix.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtOmegaMatrix.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtOmegaMatrix, "Ω for tension and compression across the fibres (ASD). From the project's specification or the supplier's design manual; 1.0 = no margin.");
        // 
        // lblShear
        // 
        this.lblShear.Name = "lblShear";
        this.lblShear.Location = new System.Drawing.Point(12, 208);
        this.lblShear.Size = new System.Drawing.Size(230, 20);
        this.lblShear.Text = "In-Plane Shear (S12)";
        this.lblShear.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtPhiShear
        // 
        this.txtPhiShear.Name = "txtPhiShear";
        this.txtPhiShear.Location = new System.Drawing.Point(250, 208);
        this.txtPhiShear.Size = new System.Drawing.Size(90, 23);
        this.txtPhiShear.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtPhiShear.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtPhiShear, "φ for in-plane shear (LRFD). From the project's standard, e.g. ASCE/SEI 74-23; 1.0 = no reduction.");
        // 
        // txtOmegaShear
        // 
        this.txtOmegaShear.Name = "txtOmegaShear";
        this.txtOmegaShear.Location = new System.Drawing.Point(370, 208);
        this.txtOmegaShear.Size = new System.Drawing.Size(90, 23);
        this.txtOmegaShear.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtOmegaShear.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtOmegaShear, "Ω for in-plane shear (ASD). From the project's specification or the supplier's design manual; 1.0 = no margin.");
        // 
        // lblInterlaminar
        // 
        this.lblInterlaminar.Name = "lblInterlaminar";
        this.lblInterlaminar.Location = new System.Drawing.Point(12, 236);
        this.lblInterlaminar.Size = new System.Drawing.Size(230, 20);
        this.lblInterlaminar.Text = "Interlaminar Shear (S13)";
        this.lblInterlaminar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtPhiInterlaminar
        // 
        this.txtPhiInterlaminar.Name = "txtPhiInterlaminar";
        this.txtPhiInterlaminar.Location = new System.Drawing.Point(250, 236);
        this.txtPhiInterlaminar.Size = new System.Drawing.Size(90, 23);
        this.txtPhiInterlaminar.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtPhiInterlaminar.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtPhiInterlaminar, "φ for shear between the plies (LRFD). From the project's standard, e.g. ASCE/SEI 74-23; 1.0 = no reduction.");
        // 
        // txtOmegaInterlaminar
        // 
        this.txtOmegaInterlaminar.Name = "txtOmegaInterlaminar";
        this.txtOmegaInterlaminar.Location = new System.Drawing.Point(370, 236);
        this.txtOmegaInterlaminar.Size = new System.Drawing.Size(90, 23);
        this.txtOmegaInterlaminar.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtOmegaInterlaminar.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtOmegaInterlaminar, "Ω for shear between the plies (ASD). From the project's specification or the supplier's design manual; 1.0 = no margin.");
        // 
        // hdrTime
        // 
        this.hdrTime.Name = "hdrTime";
        this.hdrTime.Location = new System.Drawing.Point(12, 272);
        this.hdrTime.Size = new System.Drawing.Size(300, 20);
        this.hdrTime.Text = "Time Effect λ (Load Duration)";
        this.hdrTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.hdrTime.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        this.tips.SetToolTip(this.hdrTime, "Composites lose strength under sustained load (creep rupture): λ by the longest-lasting load of each combination.");
        // 
        // lblPermanent
        // 
        this.lblPermanent.Name = "lblPermanent";
        this.lblPermanent.Location = new System.Drawing.Point(12, 296);
        this.lblPermanent.Size = new System.Drawing.Size(230, 20);
        this.lblPermanent.Text = "Permanent (Dead Load Only)";
        this.lblPermanent.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtLambdaPermanent
        // 
        this.txtLambdaPermanent.Name = "txtLambdaPermanent";
        this.txtLambdaPermanent.Location = new System.Drawing.Point(250, 296);
        this.txtLambdaPermanent.Size = new System.Drawing.Size(90, 23);
        this.txtLambdaPermanent.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtLambdaPermanent.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtLambdaPermanent, "λ for combinations of dead load only (e.g. 1.4D).");
        // 
        // lblVariable
        // 
        this.lblVariable.Name = "lblVariable";
        this.lblVariable.Location = new System.Drawing.Point(12, 324);
        this.lblVariable.Size = new System.Drawing.Size(230, 20);
        this.lblVariable.Text = "Variable (Live, Snow, Other)";
        this.lblVariable.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtLambdaVariable
        // 
        this.txtLambdaVariable.Name = "txtLambdaVariable";
        this.txtLambdaVariable.Location = new System.Drawing.Point(250, 324);
        this.txtLambdaVariable.Size = new System.Drawing.Size(90, 23);
        this.txtLambdaVariable.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtLambdaVariable.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtLambdaVariable, "λ for combinations with live, snow, rain or other loads but no wind or earthquake.");
        // 
        // lblShortTerm
        // 
        this.lblShortTerm.Name = "lblShortTerm";
        this.lblShortTerm.Location = new System.Drawing.Point(12, 352);
        this.lblShortTerm.Size = new System.Drawing.Size(230, 20);
        this.lblShortTerm.Text = "Short-Term (Wind, Earthquake)";
        this.lblShortTerm.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtLambdaShortTerm
        // 
        this.txtLambdaShortTerm.Name = "txtLambdaShortTerm";
        this.txtLambdaShortTerm.Location = new System.Drawing.Point(250, 352);
        this.txtLambdaShortTerm.Size = new System.Drawing.Size(90, 23);
        this.txtLambdaShortTerm.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtLambdaShortTerm.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtLambdaShortTerm, "λ for combinations that include wind or earthquake.");
        // 
        // hdrEnv
        // 
        this.hdrEnv.Name = "hdrEnv";
        this.hdrEnv.Location = new System.Drawing.Point(12, 388);
        this.hdrEnv.Size = new System.Drawing.Size(300, 20);
        this.hdrEnv.Text = "Environment C";
        this.hdrEnv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.hdrEnv.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
        this.tips.SetToolTip(this.hdrEnv, "Moisture, temperature and chemical exposure: the strength retained in the end-use condition.");
        // 
        // lblFibre
        // 
        this.lblFibre.Name = "lblFibre";
        this.lblFibre.Location = new System.Drawing.Point(12, 412);
        this.lblFibre.Size = new System.Drawing.Size(230, 20);
        this.lblFibre.Text = "Fibre-Dominated (Xt, Xc)";
        this.lblFibre.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtEnvFibre
        // 
        this.txtEnvFibre.Name = "txtEnvFibre";
        this.txtEnvFibre.Location = new System.Drawing.Point(250, 412);
        this.txtEnvFibre.Size = new System.Drawing.Size(90, 23);
        this.txtEnvFibre.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtEnvFibre.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtEnvFibre, "C on the strengths along the fibres.");
        // 
        // lblMatrixEnv
        // 
        this.lblMatrixEnv.Name = "lblMatrixEnv";
        this.lblMatrixEnv.Location = new System.Drawing.Point(12, 440);
        this.lblMatrixEnv.Size = new System.Drawing.Size(230, 20);
        this.lblMatrixEnv.Text = "Matrix-Dominated (Yt, Yc, S12, S13)";
        this.lblMatrixEnv.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // txtEnvMatrixEnv
        // 
        this.txtEnvMatrixEnv.Name = "txtEnvMatrixEnv";
        this.txtEnvMatrixEnv.Location = new System.Drawing.Point(250, 440);
        this.txtEnvMatrixEnv.Size = new System.Drawing.Size(90, 23);
        this.txtEnvMatrixEnv.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        this.txtEnvMatrixEnv.TextChanged += new System.EventHandler(this.Field_Changed);
        this.tips.SetToolTip(this.txtEnvMatrixEnv, "C on the strengths across the fibres and in shear (the resin is more sensitive to moisture and heat).");
        // 
        // errorLabel
        // 
        this.errorLabel.Name = "errorLabel";
        this.errorLabel.Location = new System.Drawing.Point(12, 472);
        this.errorLabel.Size = new System.Drawing.Size(496, 34);
        this.errorLabel.Text = "";
        this.errorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.errorLabel.ForeColor = System.Drawing.Color.Firebrick;
        this.errorLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
        // 
        // noteLabel
        // 
        this.noteLabel.Name = "noteLabel";
        this.noteLabel.Location = new System.Drawing.Point(12, 508);
        this.noteLabel.Size = new System.Drawing.Size(496, 84);
        this.noteLabel.Text = "Composite panels (shell areas whose shell section is Laminated, every ply a composite with its ply strengths) are designed with the steel method of Design → Codes: LRFD with the strength combinations, Rd = φ·λ·C·Rk; ASD with the allowable combinations, Ra = λ·C·Rk/Ω. Rk are the characteristic ply strengths of the materials. λ follows the longest-lasting load of each combination; C the service environment. The program has no built-in code values: take them from the standard or specification of the project (ASCE/SEI 74, CEN/TS 19101, DNV-ST-C501, the supplier's design manual). With every factor 1.0 the plies are checked against their characteristic strengths, with no margin, and the report says so.";
        this.noteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.noteLabel.ForeColor = System.Drawing.Color.DimGray;
        this.noteLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
        // 
        // btnOk
        // 
        this.btnOk.Name = "btnOk";
        this.btnOk.Location = new System.Drawing.Point(352, 600);
        this.btnOk.Size = new System.Drawing.Size(75, 27);
        this.btnOk.Text = "OK";
        this.btnOk.UseVisualStyleBackColor = true;
        this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Location = new System.Drawing.Point(433, 600);
        this.btnCancel.Size = new System.Drawing.Size(75, 27);
        this.btnCancel.Text = "Cancel";
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        // 
        // tips
        // 
        this.tips.AutoPopDelay = 15000;
        this.tips.InitialDelay = 400;
        this.tips.ReshowDelay = 100;
        // 
        // CompositeFactorsForm
        // 
        this.AcceptButton = this.btnOk;
        this.CancelButton = this.btnCancel;
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(520, 640);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CompositeFactorsForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "Composite Panel Factors";
        this.Controls.Add(this.lblName);
        this.Controls.Add(this.txtName);
        this.Controls.Add(this.lblCriterion);
        this.Controls.Add(this.cboCriterion);
        this.Controls.Add(this.hdrStrength);
        this.Controls.Add(this.hdrMode);
        this.Controls.Add(this.hdrPhi);
        this.Controls.Add(this.hdrOmega);
        this.Controls.Add(this.lblFibreTension);
        this.Controls.Add(this.txtPhiFibreTension);
        this.Controls.Add(this.txtOmegaFibreTension);
        this.Controls.Add(this.lblFibreCompression);
        this.Controls.Add(this.txtPhiFibreCompression);
        this.Controls.Add(this.txtOmegaFibreCompression);
        this.Controls.Add(this.lblMatrix);
        this.Controls.Add(this.txtPhiMatrix);
        this.Controls.Add(this.txtOmegaMatrix);
        this.Controls.Add(this.lblShear);
        this.Controls.Add(this.txtPhiShear);
        this.Controls.Add(this.txtOmegaShear);
        this.Controls.Add(this.lblInterlaminar);
        this.Controls.Add(this.txtPhiInterlaminar);
        this.Controls.Add(this.txtOmegaInterlaminar);
        this.Controls.Add(this.hdrTime);
        this.Controls.Add(this.lblPermanent);
        this.Controls.Add(this.txtLambdaPermanent);
        this.Controls.Add(this.lblVariable);
        this.Controls.Add(this.txtLambdaVariable);
        this.Controls.Add(this.lblShortTerm);
        this.Controls.Add(this.txtLambdaShortTerm);
        this.Controls.Add(this.hdrEnv);
        this.Controls.Add(this.lblFibre);
        this.Controls.Add(this.txtEnvFibre);
        this.Controls.Add(this.lblMatrixEnv);
        this.Controls.Add(this.txtEnvMatrixEnv);
        this.Controls.Add(this.errorLabel);
        this.Controls.Add(this.noteLabel);
        this.Controls.Add(this.btnOk);
        this.Controls.Add(this.btnCancel);
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    #endregion
}
