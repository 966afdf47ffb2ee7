/*
 * Checks CmdSplit and CmdUnsplit on a sketched run. Trays become straight units and the LOD100
 * bend becomes its LOD300 version, unsplit brings the trays back, and a tray that is too short
 * fails the whole command with the run left as it was.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Xunit;
using static DRAVEVIO.Tools.Busway.Tests.TestModel;

namespace DRAVEVIO.Tools.Busway.Tests
{
    public class SplitTests
    {
        [Fact]
        public void Split_ReplacesTraysWithStraightUnitsAndTheElbowWithItsLod300()
        {
            UIDocument uidoc = Open();
            CableTray tray = SketchRun(uidoc.Document, 7000, 4000);
            uidoc.Selection.Picks.Enqueue(() => new Reference(tray, XYZ.Zero));
            // no straight unit placed yet: its symbol is not active
            Assert.False(All<FamilySymbol>(uidoc.Document).Single(s => s.Name == "Cu_Straight Unit W Outlet").IsActive);

            Assert.Equal(Result.Succeeded, Run(new CmdSplit(), uidoc));

            // The 7000 mm tray splits as 3000 + 3000 + 1000 and the 4000 mm tray as 3000 + 1000,
            // and no CableTray remains.
            Assert.Equal(new[] { "Busway Flanged End LOD300", "straight 3000", "straight 3000", "straight 1000", "Busway Horizontal Bend LOD300", "straight 3000", "straight 1000" },
                Chain(uidoc.Document));
            Assert.Empty(All<CableTray>(uidoc.Document));
        }

        [Fact]
        public void Unsplit_BringsBackTheTraysAndTheLod100Elbow()
        {
            UIDocument uidoc = Open();
            CableTray tray = SketchRun(uidoc.Document, 7000, 4000);
            uidoc.Selection.Picks.Enqueue(() => new Reference(tray, XYZ.Zero));
            Assert.Equal(Result.Succeeded, Run(new CmdSplit(), uidoc));
            // The last family instance found is picked as the element to unsplit.
            uidoc.Selection.Picks.Enqueue(() => new Reference(All<FamilyInstance>(uidoc.Document).Last(), XYZ.Zero));

            Assert.Equal(Result.Succeeded, Run(new CmdUnsplit(), uidoc));

            Assert.Equal(new[] { "Busway Flanged End LOD300", "tray 7000 x 135 x 129", "Busway Horizontal Bend LOD100", "tray 4000 x 135 x 129" }, Chain(uidoc.Document));
        }

        [Fact]
        public void Split_FailsWholeOnATrayShorterThanL1AndHalvesTheLastTwoUnits()
        {
            UIDocument uidoc = Open();
            SketchRun(uidoc.Document, 400, 4000);
            List<string> before = Chain(uidoc.Document);
            uidoc.Selection.Picks.Enqueue(() => new Reference(All<CableTray>(uidoc.Document).Last(), XYZ.Zero));

            // The 400 mm tray is too short to split, so the command returns Failed, prints its
            // message to the console, and the chain matches the one captured before the run.
            Assert.Equal(Result.Failed, Run(new CmdSplit(), uidoc, out string dialog));
            Assert.Contains("The split process failed!", dialog);
            Assert.Equal(before, Chain(uidoc.Document));

            uidoc = Open();
            CableTray tray = SketchRun(uidoc.Document, 3200, 4000);
            uidoc.Selection.Picks.Enqueue(() => new Reference(tray, XYZ.Zero));
            Assert.Equal(Result.Succeeded, Run(new CmdSplit(), uidoc));
            // A 3200 mm tray becomes units of 1750 and 1450 mm, which add up to 3200, rather than
            // 3000 and a 200 mm piece.
            Assert.Equal(new[] { "straight 1750", "straight 1450" }, Chain(uidoc.Document).Skip(1).Take(2));
        }
    }
}
