/*
 * Drives the sketch and auto-route code on the test project: CmdSketch runs with queued picks,
 * Sketch_Route creates start and end buffers, and the auto-route steps are invoked one by one
 * through reflection. Results are read back with TestModel.Chain, which walks the run from the
 * feed unit and names each element by family or by tray size in millimetres. The helpers at the
 * end place a feed unit and rotate it a quarter turn, so the end buffer and the auto-route meet a
 * connector facing a known direction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using RevitStandIn;
using Xunit;
using static DRAVEVIO.Tools.Busway.Tests.TestModel;

namespace DRAVEVIO.Tools.Busway.Tests
{
    public class SketchTests
    {
        [Fact]
        public void Sketch_DrawsTraysFromTheFeedUnitAndTurnsThroughAnElbow()
        {
            UIDocument uidoc = Open();
            Document doc = uidoc.Document;
            XYZ start = new XYZ(0, 0, 10);
            XYZ corner = start + 7000 * Mm * XYZ.BasisX;
            // The first pick is the feed unit at the start point, and the next two are points on
            // model curves at the corner and 4000 mm along Y from it, giving a 7000 mm tray, a
            // turn and a 4000 mm tray.
            uidoc.Selection.Picks.Enqueue(() => new Reference(FeedUnit(doc), start));
            uidoc.Selection.Picks.Enqueue(() => BuswayContent.PickOnModelCurve(doc, corner));
            uidoc.Selection.Picks.Enqueue(() => BuswayContent.PickOnModelCurve(doc, corner + 4000 * Mm * XYZ.BasisY));

            Assert.Equal(Result.Succeeded, Run(new CmdSketch(), uidoc));

            // Both trays keep the 135 x 129 mm section, and the fitting between them is the LOD100
            // bend.
            Assert.Equal(new[] { "Busway Flanged End LOD300", "tray 7000 x 135 x 129", "Busway Horizontal Bend LOD100", "tray 4000 x 135 x 129" }, Chain(doc));
            FamilyInstance elbow = All<FamilyInstance>(doc).Single(f => f.Symbol.FamilyName.Contains("Bend"));
            Assert.Equal("1000", doc.GetElement(elbow.LookupParameter("Rated Current").AsElementId()).Name);
            Assert.Equal(306 * SettingsModel.mmtoft, elbow.LookupParameter("Xmin_Ymin").AsDouble(), 9);
            Assert.Equal(400 * SettingsModel.mmtoft, elbow.LookupParameter("Xstd_Ystd").AsDouble(), 9);
            // The finished command leaves no ModelCurve elements in the document.
            Assert.Empty(All<ModelCurve>(doc));
        }

        [Fact]
        public void AutoRouteBuffers_StartOnlyFromFittingsAndEndOnTheMainRoutesLevel()
        {
            Document doc = Open().Document;
            SketchRun(doc, 7000, 4000);
            int trays = All<CableTray>(doc).Count;

            Sketch_Route fromTray = new Sketch_Route(doc);
            // Starting from a tray adds no buffer, so the tray count stays as it was.
            fromTray.InitializeStartElement(All<CableTray>(doc).Last());
            fromTray.CreateStartBufferifNeeded();
            Assert.Equal(trays, All<CableTray>(doc).Count);

            Sketch_Route fromFeedUnit = new Sketch_Route(doc);
            fromFeedUnit.InitializeStartElement(Place(doc, "Cu_Flanged End", new XYZ(0, 20, 10)));
            fromFeedUnit.CreateStartBufferifNeeded();
            // From a feed unit with nothing attached, the start buffer is a new tray exactly
            // CmdSketch.bufferLength long, and LastConnector now belongs to that tray.
            Assert.Equal(CmdSketch.bufferLength, ((CableTray)fromFeedUnit.LastConnector.Owner).get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), 9);

            // The upward-facing feed unit sits at z 0: with the main route at height 10 the buffer
            // ends at (20, 0, 10), and with it at -5, below the unit, the buffer stops
            // bufferLength above the unit instead.
            Assert.Equal(new XYZ(20, 0, 10).ToString(), EndBuffer(doc, new XYZ(20, 0, 0), 10).ToString());
            Assert.Equal(new XYZ(30, 0, CmdSketch.bufferLength).ToString(), EndBuffer(doc, new XYZ(30, 0, 0), -5).ToString());
        }

        [Fact]
        public void AutoRoute_JoinsAFreeTrayInLineAndTurnsIntoAFeedUnitAcrossTheRun()
        {
            Document doc = Open().Document;
            CableTray free;
            using (Transaction transaction = new Transaction(doc, "Free tray"))
            {
                transaction.Start();
                // A free tray from x 20 to x 30 ft at height 10, in line with the run's X
                // direction.
                free = CableTray.Create(doc, All<CableTrayType>(doc).Single().Id, new XYZ(20, 0, 10), new XYZ(30, 0, 10), ElementId.InvalidElementId);
                transaction.Commit();
            }
            AutoRoute(doc, free);
            // The two new trays, 1219 and 4877 mm, add up to 6096 mm (20 ft), reaching the free
            // tray's start; the free tray itself is 3048 mm (10 ft), and its section reads 0 x 0.
            Assert.Equal(new[] { "Busway Flanged End LOD300", "tray 1219 x 135 x 129", "tray 4877 x 135 x 129", "tray 3048 x 0 x 0" }, Chain(doc));

            doc = Open().Document;
            // This feed unit is turned about Z so that its connector faces -Y, and reaching it
            // takes three bends before the run ends in its flanged end.
            AutoRoute(doc, PlaceTurned(doc, new XYZ(20, 10, 10), XYZ.BasisZ));
            Assert.Equal(new[] { "Busway Flanged End LOD300", "tray 1219 x 135 x 129", "Busway Horizontal Bend LOD100", "tray 1829 x 135 x 129",
                "Busway Horizontal Bend LOD100", "tray 4877 x 135 x 129", "Busway Horizontal Bend LOD100", "tray 1219 x 135 x 129", "Busway Flanged End LOD300" }, Chain(doc));
        }

        // Sketch's Auto mode from the feed unit to the end element: the steps of Sketch_AutoRoute.AutomateCreation, whose WPF
        // MessageBox keeps it from running under Mono.
        private static void AutoRoute(Document doc, Element end)
        {
            // The static tray type is set first, as SketchRun also does, before any route creates
            // trays.
            CmdSketch.CableTrayType = HelperMethods.GetCableTrays(doc, "Channel Cable Tray").First();
            Sketch_Route mainRoute = new Sketch_Route(doc);
            Sketch_Route endRoute = new Sketch_Route(doc);
            mainRoute.InitializeStartElement(FeedUnit(doc));
            endRoute.InitializeStartElement(end);
            mainRoute.CreateStartBufferifNeeded();
            // The end buffer is given the height of the main route's last connector after its
            // start buffer, so both routes end on that level.
            endRoute.CreateEndBufferifNeeded(mainRoute.LastConnector.Origin.Z);
            // The three private static steps run in this order, each with the document and both
            // routes.
            foreach (string step in new[] { "CreateWithAutoRoute", "MergeLastTrayIfNeeded", "ConnectRoute" })
            {
                typeof(Sketch_AutoRoute).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { doc, mainRoute, endRoute });
            }
        }

        // The end of the buffer made for an upward facing feed unit at point, the main route ending at height z.
        private static XYZ EndBuffer(Document doc, XYZ point, double z)
        {
            Sketch_Route endRoute = new Sketch_Route(doc);
            endRoute.InitializeStartElement(PlaceTurned(doc, point, XYZ.BasisY));
            endRoute.CreateEndBufferifNeeded(z);
            return endRoute.LastConnector.Origin;
        }

        // A feed unit at point, its connector turned a quarter turn about axis (+X to +Z about Y, +X to -Y about Z).
        private static FamilyInstance PlaceTurned(Document doc, XYZ point, XYZ axis)
        {
            FamilyInstance feedUnit = Place(doc, "Cu_Flanged End", point);
            using (Transaction transaction = new Transaction(doc, "Turn"))
            {
                transaction.Start();
                // Rotating by -π/2 about the line from point along axis turns +X to +Z about Y,
                // which gives the upward-facing unit that EndBuffer uses, and +X to -Y about Z.
                ElementTransformUtils.RotateElement(doc, feedUnit.Id, Line.CreateBound(point, point + axis), -System.Math.PI / 2);
                transaction.Commit();
            }
            return feedUnit;
        }
    }
}
