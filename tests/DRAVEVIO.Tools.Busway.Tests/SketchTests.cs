using System.Collections.Generic;
using System.Linq;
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
            uidoc.Selection.Picks.Enqueue(() => new Reference(FeedUnit(doc), start));
            uidoc.Selection.Picks.Enqueue(() => BuswayContent.PickOnModelCurve(doc, corner));
            uidoc.Selection.Picks.Enqueue(() => BuswayContent.PickOnModelCurve(doc, corner + 4000 * Mm * XYZ.BasisY));

            Assert.Equal(Result.Succeeded, Run(new CmdSketch(), uidoc));

            Assert.Equal(new[] { "Busway Flanged End LOD300", "tray 7000 x 135 x 129", "Busway Horizontal Bend LOD100", "tray 4000 x 135 x 129" }, Chain(doc));
            FamilyInstance elbow = All<FamilyInstance>(doc).Single(f => f.Symbol.FamilyName.Contains("Bend"));
            Assert.Equal("1000", doc.GetElement(elbow.LookupParameter("Rated Current").AsElementId()).Name);
            Assert.Equal(306 * SettingsModel.mmtoft, elbow.LookupParameter("Xmin_Ymin").AsDouble(), 9);
            Assert.Equal(400 * SettingsModel.mmtoft, elbow.LookupParameter("Xstd_Ystd").AsDouble(), 9);
            Assert.Empty(All<ModelCurve>(doc));
        }

        [Fact]
        public void AutoRouteBuffers_StartOnlyFromFittingsAndEndOnTheMainRoutesLevel()
        {
            Document doc = Open().Document;
            SketchRun(doc, 7000, 4000);
            int trays = All<CableTray>(doc).Count;

            Sketch_Route fromTray = new Sketch_Route(doc);
            fromTray.InitializeStartElement(All<CableTray>(doc).Last());
            fromTray.CreateStartBufferifNeeded();
            Assert.Equal(trays, All<CableTray>(doc).Count);

            Sketch_Route fromFeedUnit = new Sketch_Route(doc);
            fromFeedUnit.InitializeStartElement(Place(doc, "Cu_Flanged End", new XYZ(0, 20, 10)));
            fromFeedUnit.CreateStartBufferifNeeded();
            Assert.Equal(CmdSketch.bufferLength, ((CableTray)fromFeedUnit.LastConnector.Owner).get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), 9);

            Assert.Equal(new XYZ(20, 0, 10).ToString(), EndBuffer(doc, new XYZ(20, 0, 0), 10).ToString());
            Assert.Equal(new XYZ(30, 0, CmdSketch.bufferLength).ToString(), EndBuffer(doc, new XYZ(30, 0, 0), -5).ToString());
        }

        // The end of the buffer made for an upward facing feed unit at point, the main route ending at height z.
        private static XYZ EndBuffer(Document doc, XYZ point, double z)
        {
            FamilyInstance upward = Place(doc, "Cu_Flanged End", point);
            using (Transaction transaction = new Transaction(doc, "Turn up"))
            {
                transaction.Start();
                ElementTransformUtils.RotateElement(doc, upward.Id, Line.CreateBound(point, point + XYZ.BasisY), -System.Math.PI / 2);
                transaction.Commit();
            }
            Sketch_Route endRoute = new Sketch_Route(doc);
            endRoute.InitializeStartElement(upward);
            endRoute.CreateEndBufferifNeeded(z);
            return endRoute.LastConnector.Origin;
        }
    }
}
