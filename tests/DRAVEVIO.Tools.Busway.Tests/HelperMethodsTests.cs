/*
 * Checks three HelperMethods entry points against elements placed in a freshly opened project: the
 * size parameters that a straight unit takes from the rating, the elbow dimension parameters for
 * each elbow type, and placing an inactive symbol on a face reference. Each test opens its own
 * document through TestModel.Open, so no element carries over from one test to the next.
 */
using Autodesk.Revit.DB;
using Xunit;
using static DRAVEVIO.Tools.Busway.Tests.TestModel;

namespace DRAVEVIO.Tools.Busway.Tests
{
    public class HelperMethodsTests
    {
        [Fact]
        public void SetFamilyInstanceParameters_TakesTheSettingInItsOwnTransaction()
        {
            // The "2500 A" rating is passed so that the expected Rated Current name and sizes
            // below come from that rating rather than from the default "1000 A".
            Document doc = Open("2500 A").Document;
            FamilyInstance straight = Place(doc, "Cu_Straight Unit W Outlet", XYZ.Zero);

            HelperMethods.SetFamilyInstanceParameters(straight, true, false);
            Assert.Equal("2500", doc.GetElement(straight.LookupParameter("Rated Current").AsElementId()).Name);
            Assert.Equal(274 * SettingsModel.mmtoft, straight.LookupParameter("Height").AsDouble(), 9);
            Assert.Equal(135 * SettingsModel.mmtoft, straight.LookupParameter("Width").AsDouble(), 9);

            // With true as the third argument the two sizes trade places: 274 mm moves from Height
            // to Width and 135 mm moves from Width to Height.
            HelperMethods.SetFamilyInstanceParameters(straight, true, true);
            Assert.Equal(135 * SettingsModel.mmtoft, straight.LookupParameter("Height").AsDouble(), 9);
            Assert.Equal(274 * SettingsModel.mmtoft, straight.LookupParameter("Width").AsDouble(), 9);
        }

        [Theory]
        [InlineData("Cu_Flatwise Elbow", 306)]
        [InlineData("Cu_Edgewise Elbow", 308)]
        public void ChangeElbowParameters_TakesDataClassValuesForTheElbowType(string symbolName, double xminYmin)
        {
            Document doc = Open().Document;
            FamilyInstance elbow = Place(doc, symbolName, XYZ.Zero);

            HelperMethods.ChangeElbowParameters(elbow, true);

            // Only Xmin_Ymin differs between the two elbow types (306 mm flatwise, 308 mm
            // edgewise), while Xstd_Ystd is 400 mm for both.
            Assert.Equal(xminYmin * SettingsModel.mmtoft, elbow.LookupParameter("Xmin_Ymin").AsDouble(), 9);
            Assert.Equal(400 * SettingsModel.mmtoft, elbow.LookupParameter("Xstd_Ystd").AsDouble(), 9);
        }

        [Fact]
        public void PlaceFamilyInstanceOnRef_ActivatesTheSymbolAndPlacesItOnTheFace()
        {
            Document doc = Open().Document;
            FamilySymbol feedUnit = FeedUnit(doc).Symbol;
            // A new symbol with Height 0 is built, and it is not active yet, so the 129 mm and
            // IsActive asserted below must come from the placement call.
            FamilySymbol inactive = new FamilySymbol(feedUnit.Family, "Cu_Flanged End 2", new System.Collections.Generic.Dictionary<string, object> { { "Height", 0.0 } });
            inactive.AddConnector(XYZ.Zero, XYZ.BasisX, XYZ.BasisZ);
            XYZ point = new XYZ(2, 3, 4);
            Face face = new Face(new XYZ(0, 0, 4), XYZ.BasisX, XYZ.BasisY, new BoundingBoxUV { Min = new UV(0, 0), Max = new UV(10, 10) });

            FamilyInstance placed = HelperMethods.PlaceFamilyInstanceOnRef(doc, new Reference(FeedUnit(doc), point, face), inactive, point);

            Assert.True(inactive.IsActive);
            Assert.Same(inactive, placed.Symbol);
            // Comparing the printed forms checks that the nearest connector lands on the picked
            // point to the precision ToString shows, not to exact double equality.
            Assert.Equal(point.ToString(), HelperMethods.GetNearestConnector(placed, point).Origin.ToString());
            Assert.Equal(129 * SettingsModel.mmtoft, placed.LookupParameter("Height").AsDouble(), 9);
        }
    }
}
