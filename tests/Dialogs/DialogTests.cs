/*
 * Drives the real dialogs from tests without a user. Each test builds a form, shows it modeless
 * and reaches into its private controls and lists through Get to type values and press buttons.
 * Boxes counts and closes any modal warning box a click opens, so a refusal shows up as a count
 * instead of a hung test. InMillimetres swaps the shared DisplayUnits.Shown and puts it back
 * afterwards, so lengths typed in a form are read in millimetres and come back in metres. The
 * xUnit "WinForms" collection keeps these tests from running in parallel with others in that
 * collection.
 */
using System.Reflection;
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.UI;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Dialogs;

/// <summary>
/// The dialogs with real rules: each form's result for good input and its refusal of a bad field.
/// The forms are shown modeless; a warning box a refusal opens is closed by a timer and counted.
/// </summary>
[Collection("WinForms")]
public class DialogTests
{
    /// <summary>
    /// Reads a private instance field by name and casts it to T; a field not found under that name
    /// ends the test in a NullReferenceException.
    /// </summary>
    static T Get<T>(object form, string name) =>
        (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    /// <summary>Runs the action, closes every modal box it opens, and returns how many there were.</summary>
    static int Boxes(Action act)
    {
        // A modal box runs its own message loop, so this timer's Tick is still dispatched while
        // act is blocked inside the box.
        int count = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // The list is copied first because closing a form changes Application.OpenForms; only
            // modal forms are closed, so the modeless test form stays open.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                if (f.Modal) { count++; f.Close(); }
        };
        timer.Start();
        // Stopping in finally keeps a late tick from closing a box opened after act returns or
        // throws.
        try { act(); }
        finally { timer.Stop(); }
        return count;
    }

    /// <summary>Runs the test with millimetres as the shown length unit.</summary>
    static void InMillimetres(Action act)
    {
        // The previous units are restored even when an assertion inside act fails.
        var old = DisplayUnits.Shown;
        DisplayUnits.Shown = new UnitSystem { Force = ForceUnit.kN, Length = LengthUnit.mm };
        try { act(); }
        finally { DisplayUnits.Shown = old; }
    }

    [Fact]
    public void InputFormReadsTypedUnitsAndRefusesText() => InMillimetres(() =>
    {
        using var form = new InputForm();
        form.Setup("Span", "", new[]
        {
            new InputField("Span", 2.0, min: 0, kind: UnitKind.Length),
            new InputField("Bays", 3, integer: true, min: 1),
        });
        form.Show();
        // The text boxes follow the order of the InputField array.
        var inputs = Get<List<Control>>(form, "_inputs");
        // The stored 2 m is offered in the shown unit.
        Assert.Equal("2000", inputs[0].Text);
        // Typed in millimetres, 1500 comes back in Values as 1.5 m; the integer field gives 4.
        inputs[0].Text = "1500";
        inputs[1].Text = "4";
        Assert.Equal(0, Boxes(() => Get<Button>(form, "okButton").PerformClick()));
        Assert.Equal(new[] { 1.5, 4 }, form.Values);

        // A word, a fraction where a whole number is asked, and a value under the minimum are refused.
        foreach (var (span, bays) in new[] { ("abc", "4"), ("1500", "2.5"), ("-1", "4") })
        {
            // Each bad pair gets a fresh form so text from an earlier pass cannot carry over.
            using var again = new InputForm();
            again.Setup("Span", "", new[]
            {
                new InputField("Span", 2.0, min: 0, kind: UnitKind.Length),
                new InputField("Bays", 3, integer: true, min: 1),
            });
            again.Show();
            var boxes = Get<List<Control>>(again, "_inputs");
            boxes[0].Text = span;
            boxes[1].Text = bays;
            // A refusal opens exactly one box, leaves Values null and DialogResult None, so the
            // form stays open.
            Assert.Equal(1, Boxes(() => Get<Button>(again, "okButton").PerformClick()));
            Assert.Null(again.Values);
            Assert.Equal(DialogResult.None, again.DialogResult);
        }
    });

    [Fact]
    public void LoadCasesFormWritesCombinationFactors()
    {
        using var form = new LoadCasesForm();
        form.Show();
        Get<Button>(form, "btnAddCase").PerformClick();      // L
        Get<Button>(form, "btnAddCase").PerformClick();      // Lr
        Get<TabControl>(form, "tabs").SelectedTab = Get<TabPage>(form, "tabCombos");
        // A new combination starts with a factor of 1.0 on the first case only.
        Get<Button>(form, "btnAddCombo").PerformClick();     // C1 = 1.0 L
        var combos = Get<List<LoadCombination>>(form, "_combos");
        var cases = Get<List<LoadCase>>(form, "_cases");
        var terms = Get<DataGridView>(form, "dgvTerms");
        LoadCombination c = Assert.Single(combos);
        Assert.Equal(1, c.FactorOf(cases[0].Id));

        // Column 1 holds the factor; setting the cell writes straight into the combination, adding
        // a term for the second case.
        terms.Rows[1].Cells[1].Value = "1.6";
        Assert.Equal(1.6, c.FactorOf(cases[1].Id));
        Assert.Equal(2, c.Terms.Count);

        // Text is refused on the row and leaves the factor as it was.
        terms.Rows[1].Cells[1].Value = "abc";
        Assert.Equal("Enter a number", terms.Rows[1].ErrorText);
        Assert.Equal(1.6, c.FactorOf(cases[1].Id));

        // A factor of 0 takes the case out; a combination left without cases is refused on OK.
        terms.Rows[0].Cells[1].Value = "0";
        terms.Rows[1].Cells[1].Value = "0";
        Assert.Empty(c.Terms);
        Assert.Equal(1, Boxes(() => Get<Button>(form, "btnOk").PerformClick()));
        Assert.Equal(DialogResult.None, form.DialogResult);

        // A nonzero factor puts a term back, so OK closes the form with DialogResult.OK.
        terms.Rows[0].Cells[1].Value = "1.2";
        Assert.Equal(0, Boxes(() => Get<Button>(form, "btnOk").PerformClick()));
        Assert.Equal(DialogResult.OK, form.DialogResult);
    }

    [Fact]
    public void GridSystemFormGeneratesSpacingAndRefusesZero()
    {
        using var form = new GridSystemForm();
        form.Show();
        var x = Get<GridAxisEditor>(form, "xEditor");
        // In spacing mode four lines from 0 at 6 give 0, 6, 12 and 18, labelled on from A.
        Get<RadioButton>(x, "rbSpacing").Checked = true;
        Get<NumericUpDown>(x, "nudCount").Value = 4;
        Get<TextBox>(x, "txtSpacing").Text = "6";
        Get<TextBox>(x, "txtStart").Text = "0";
        Get<TextBox>(x, "txtFirstLabel").Text = "A";
        Assert.Equal(0, Boxes(() => Get<Button>(x, "btnGenerate").PerformClick()));
        var lines = x.Lines;
        Assert.Equal(new[] { "A", "B", "C", "D" }, lines.Select(l => l.Label));
        Assert.Equal(new[] { 0.0, 6, 12, 18 }, lines.Select(l => l.Coordinate));

        // A spacing of 0 is refused and keeps the lines.
        Get<TextBox>(x, "txtSpacing").Text = "0";
        Assert.Equal(1, Boxes(() => Get<Button>(x, "btnGenerate").PerformClick()));
        Assert.Equal(4, x.Lines.Count);

        Assert.Equal(0, Boxes(() => Get<Button>(form, "btnOk").PerformClick()));
        Assert.Equal(DialogResult.OK, form.DialogResult);
        // On OK the form's _grid takes the editor's lines, so its fourth X line sits at 18.
        Assert.Equal(18, Get<GridSystem>(form, "_grid").X[3].Coordinate);
    }

    [Fact]
    public void LoadFormReadsShownRowsAndRefusesText()
    {
        // The null middle row leaves that row unused; its entry in A stays 0.
        var spec = new LoadForm.Spec
        {
            Title = "Nodal load", Cases = new[] { "D", "L" }, Case = 0,
            HeadA = "Force", RowsA = new[] { "Fx", null!, "Fz" }, KindA = UnitKind.Force,
        };
        using var form = new LoadForm();
        // Fill is private, so reflection loads the spec into the form without going through a
        // modal call.
        typeof(LoadForm).GetMethod("Fill", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object[] { spec });
        form.Show();
        Get<TextBox>(form, "a1Box").Text = "12";
        Get<TextBox>(form, "a3Box").Text = "abc";
        Assert.Equal(1, Boxes(() => Get<Button>(form, "okButton").PerformClick()));
        Assert.Equal(DialogResult.None, form.DialogResult);
        // A refused OK leaves spec.A untouched at three zeros.
        Assert.Equal(new double[3], spec.A);

        Get<TextBox>(form, "a3Box").Text = "-5";
        Get<ComboBox>(form, "caseCombo").SelectedIndex = 1;
        Assert.Equal(0, Boxes(() => Get<Button>(form, "okButton").PerformClick()));
        Assert.Equal(DialogResult.OK, form.DialogResult);
        // Only an accepted OK writes the typed forces and the chosen case index back into the
        // spec.
        Assert.Equal(new[] { 12.0, 0, -5 }, spec.A);
        Assert.Equal(1, spec.Case);
    }

    [Fact]
    public void DivideFormReadsLengthsAndRefusesText() => InMillimetres(() =>
    {
        using var form = new DivideForm();
        // "2*1500 500" reads as two 1500 mm pieces and one of 500 mm, returned in metres.
        form.Setup(2, false, 2, "2*1500 500", DivideFrom.End, false, false);
        form.Show();
        Assert.Equal(0, Boxes(() => Get<Button>(form, "okButton").PerformClick()));
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal(new[] { 1.5, 1.5, 0.5 }, form.Lengths);
        Assert.Equal(DivideFrom.End, form.From);

        using var bad = new DivideForm();
        // A single unreadable token refuses the whole list, so Lengths stays null.
        bad.Setup(1, false, 2, "2 abc", DivideFrom.Start, false, false);
        bad.Show();
        Assert.Equal(1, Boxes(() => Get<Button>(bad, "okButton").PerformClick()));
        Assert.Equal(DialogResult.None, bad.DialogResult);
        Assert.Null(bad.Lengths);
    });

    [Fact]
    public void DivideFormKeepsCurvesAfterOk()
    {
        using var form = new DivideForm();
        form.Setup(1, true, 2, "", DivideFrom.Start, false, true);
        // ShowDialog blocks, so the tick ticks the check box and presses OK; it stops the timer
        // first so this runs once.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) => { timer.Stop(); Get<CheckBox>(form, "chkKeepCurved").Checked = true; Get<Button>(form, "okButton").PerformClick(); };
        timer.Start();
        Assert.Equal(DialogResult.OK, form.ShowDialog());
        // Read after the dialog closed, as the caller does.
        Assert.True(form.KeepCurved);
    }

    [Fact]
    public void EndOffsetsFormKeepsAZeroRigidFactor()
    {
        using var form = new EndOffsetsForm();
        // The last argument, a rigid factor of 0, must come back as 0 after OK.
        form.Setup("m", 0.2, 0.2, 0);
        form.Show();
        Get<Button>(form, "okButton").PerformClick();
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal(0, form.RigidFactor);
    }

    [Fact]
    public void SpringAndReleaseStiffnessesAreForcePerLength() => InMillimetres(() =>
    {
        // A node spring of 1000 kN/m is 1 kN/mm; typing 2 stores 2000 kN/m.
        Node node = new DrawingModel().AddNode(new SOLLAVIK.Frame3D.Geometry.Point3D(0, 0, 0));
        // 1000 kN/m is shown as 1 in kN/mm.
        node.Spring[0] = 1000;
        using var springs = new SpringsForm();
        springs.Setup(new[] { node }, new Member[0]);
        springs.Show();
        Assert.Equal("kN/mm", Get<Label>(springs, "lblKxUnit").Text);
        Assert.Equal("1", Get<TextBox>(springs, "txtKx").Text);
        Get<TextBox>(springs, "txtKx").Text = "2";
        // Typing 2 in kN/mm stores 2000 kN/m on the node when OK is pressed.
        Get<Button>(springs, "btnOk").PerformClick();
        Assert.Equal(2000, node.Spring[0], 6);

        // The axial release stiffness of a member end is read the same way.
        using var release = new ReleaseForm();
        release.Show();
        // Ticking the axial release box makes its stiffness field count; 1 kN/mm lands in _k as
        // 1000 kN/m.
        Get<CheckBox>(release, "sNCheck").Checked = true;
        Get<TextBox>(release, "sNBox").Text = "1";
        Get<Button>(release, "okButton").PerformClick();
        Assert.Equal("kN/mm", Get<Label>(release, "sNUnit").Text);
        Assert.Equal(1000, Get<double[,]>(release, "_k")[0, 3], 6);
    });

    [Fact]
    public void BraceConnectionsHintAsksForACodeOnlyWhenTheChosenOneHasNoBraceChecks()
    {
        // a column, a beam on it and a brace from the column's foot to the beam's far end
        var m = new DrawingModel { SteelCode = SteelDesignCode.Ecp205_2001 };
        Node a = m.AddNode(new SOLLAVIK.Frame3D.Geometry.Point3D(0, 0, 0)), b = m.AddNode(new SOLLAVIK.Frame3D.Geometry.Point3D(0, 0, 3)),
             c = m.AddNode(new SOLLAVIK.Frame3D.Geometry.Point3D(5, 0, 3));
        m.AddLine(a, b).DesignRole = MemberRole.Column;
        m.AddLine(b, c).DesignRole = MemberRole.Beam;
        m.AddLine(a, c).DesignRole = MemberRole.Brace;
        // Every member takes the model's first section.
        foreach (Member e in m.Members()) e.SectionId = m.Sections[0].Id;
        string Hint()
        {
            // The form's constructor is non-public, so Activator builds it with the model and four
            // nulls; each call makes a fresh form and disposes it after reading the hint.
            using var form = (Form)Activator.CreateInstance(typeof(BraceConnectionsForm), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object?[] { m, null, null, null, null }, null)!;
            return Get<Label>(form, "_hint").Text;
        }

        // Under the 2001 code the brace checks run here; switching to the 2007 code makes the hint
        // point to the code menu instead.
        Assert.EndsWith("checked here at once.", Hint());
        m.SteelCode = SteelDesignCode.Ecp205_2007;
        Assert.EndsWith("choose it in Design → Codes.", Hint());
    }
}
