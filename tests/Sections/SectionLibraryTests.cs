/*
 * Checks that SectionLibrary turns pipe-separated text into LibrarySection rows and that each row
 * builds a Section with the given id and material id. The first test feeds Parse mixed lines and
 * expects only the one valid row back, with its table values scaled to model units. The second
 * test builds a section from every row of every shipped library and checks that each one is
 * usable.
 */
using SOLLAVIK.Frame3D.Model;
using SOLLAVIK.Frame3D.Sections;
using Xunit;

namespace SOLLAVIK.Frame3D.Tests.Sections;

public class SectionLibraryTests
{
    [Fact]
    public void RowBecomesSectionAndBadRowsAreSkipped()
    {
        // The text holds a "#" line, a header, a row ending in "\r\n", a row with an unknown shape
        // and a row with only eight columns, and Parse must return just the IPE row.
        string text = "# comment\n" +
                      "family|name|shape|h|b|tw|tf|t|d|r|a|ix|iy|sx|sy|j|mass\n" +
                      "IPE|IPE 200|WideFlange|200|100|5.6|8.5|0|0|12|28.5|1943|142|194|28.5|6.98|22.4\r\n" +
                      "X|Hex 10|Hexagon|10|10|0|0|1|0|0|1|1|1|1|1|1|1\n" +      // no such shape
                      "L|L 50x5|Angle|50|50|0|0|5\n";                            // too few columns
        List<LibrarySection> rows = SectionLibrary.Parse(text, SectionLibrary.European);
        LibrarySection row = Assert.Single(rows);
        Section s = row.ToSection(7, 3);
        var ipe = Assert.IsType<IShapeSection>(s);
        Assert.Equal(("IPE 200", 7, 3), (s.Name, s.Id, s.MaterialId));
        // Table lengths are scaled by 1e-3, so 200 becomes 0.2 and 5.6 becomes 0.0056.
        Assert.Equal(0.2, ipe.H, 12); Assert.Equal(0.0056, ipe.Tw, 12);
        Assert.False(ipe.IsWelded);
        Assert.Equal(28.5e-4, s.Properties.A, 12);          // the table's values, in model units
        // Derived values scale by a power of that factor: area by 1e-4, second moments by 1e-8 and
        // section moduli by 1e-6.
        Assert.Equal(1943e-8, s.Imajor, 14);
        Assert.Equal(194e-6, s.Properties.SxTop, 12);
        Assert.Null(s.Properties.Error);
    }

    [Fact]
    public void ShippedLibrariesParseIntoValidSections()
    {
        foreach (string lib in SectionLibrary.Libraries)
        {
            List<LibrarySection> rows = SectionLibrary.In(lib);
            // Each library must hold at least ten rows, and the library name is the failure
            // message.
            Assert.True(rows.Count >= 10, lib);
            foreach (LibrarySection row in rows)
            {
                Section s = row.ToSection(1, 1);
                Assert.True(s.Properties.Error == null && s.A > 0 && s.Imajor > 0 && s.J > 0, row.Name);
            }
        }
        // The first cold-formed row must build a ColdFormedSection flagged as cold-formed whose
        // outline can be resolved.
        Section cf = SectionLibrary.In(SectionLibrary.ColdFormed)[0].ToSection(1, 1);
        Assert.True(cf is ColdFormedSection { IsColdFormed: true });
        Assert.NotNull(ColdFormedSection.OutlineOf(cf, out _, out _, out _, out _));
    }
}
