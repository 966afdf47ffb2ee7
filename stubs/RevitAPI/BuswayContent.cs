// Stand-in for a Revit project with the busway content loaded (families, types, a placed feed unit), built on the
// Revit stand-in for the tests and the example. Revit and its .rfa families are not rebuilt here.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace RevitStandIn
{
    public static class BuswayContent
    {
        public const double MmToFeet = 1 / 304.8;
        private static readonly string[] Ratings = { "400", "630", "800", "1000", "1250", "1600", "2000", "2500", "3200", "4000", "5000", "6300" };

        // A project with the Copper busway content and a feed unit at (0, 0, 10) whose connector faces +X.
        public static Document Open()
        {
            Document doc = new Document();
            ISet<ElementId> ratedCurrents = new HashSet<ElementId>(Ratings.Select(r => new ElementType(doc, "Rated Current", r).Id));
            var typeParameters = new Dictionary<string, ISet<ElementId>> { { "Rated Current", ratedCurrents } };

            FamilySymbol feedUnit = Symbol(doc, "Busway Flanged End LOD300", "Cu_Flanged End", typeParameters, ratedCurrents);
            feedUnit.AddConnector(XYZ.Zero, XYZ.BasisX, XYZ.BasisZ);

            FamilySymbol straight = Symbol(doc, "Busway Straight Unit LOD300", "Cu_Straight Unit W Outlet", typeParameters, ratedCurrents);
            straight.DefaultParameters["L"] = 3000 * MmToFeet;
            straight.DefaultParameters["L1"] = 500 * MmToFeet;
            straight.DefaultParameters["L2"] = 3000 * MmToFeet;
            straight.AddConnector(XYZ.Zero, -XYZ.BasisX, XYZ.BasisZ);
            straight.AddConnector(XYZ.Zero, XYZ.BasisX, XYZ.BasisZ, "L");

            FamilySymbol trayElbow = null;
            foreach (string lod in new[] { "LOD100", "LOD300" })
            {
                Family family = new Family(doc, "Busway Horizontal Bend " + lod, BuiltInCategory.OST_CableTrayFitting, typeParameters);
                foreach (string elbowType in new[] { "Flatwise", "Edgewise" })
                {
                    FamilySymbol elbow = Symbol(family, "Cu_" + elbowType + " Elbow", ratedCurrents);
                    elbow.DefaultParameters["Elbow Type"] = elbowType;
                    elbow.DefaultParameters["Xmin_Ymin"] = 0.0;
                    elbow.DefaultParameters["Xstd_Ystd"] = 0.0;
                    elbow.AddConnector(XYZ.Zero, -XYZ.BasisX, XYZ.BasisY);
                    elbow.AddConnector(XYZ.Zero, XYZ.BasisY, XYZ.BasisX);
                    if (trayElbow == null) trayElbow = elbow;
                }
            }
            new CableTrayType(doc, "Channel Cable Tray Cu_Busway", trayElbow);

            using (Transaction transaction = new Transaction(doc, "Place feed unit"))
            {
                transaction.Start();
                feedUnit.Activate();
                doc.Create.NewFamilyInstance(new XYZ(0, 0, 10), feedUnit, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                transaction.Commit();
            }
            return doc;
        }

        // The user's click at a point on a model line (a guideline) drawn through it.
        public static Reference PickOnModelCurve(Document doc, XYZ point)
        {
            ModelCurve curve = new FilteredElementCollector(doc).OfClass(typeof(ModelCurve)).Cast<ModelCurve>().First(m =>
            {
                Line line = (Line)((LocationCurve)m.Location).Curve;
                return (point - line.Origin).CrossProduct(line.Direction).IsZeroLength();
            });
            return new Reference(curve, point);
        }

        private static FamilySymbol Symbol(Document doc, string familyName, string name, IDictionary<string, ISet<ElementId>> typeParameters, ISet<ElementId> ratedCurrents)
        {
            return Symbol(new Family(doc, familyName, BuiltInCategory.OST_CableTrayFitting, typeParameters), name, ratedCurrents);
        }

        private static FamilySymbol Symbol(Family family, string name, ISet<ElementId> ratedCurrents)
        {
            return new FamilySymbol(family, name, new Dictionary<string, object>
            {
                { "Rated Current", ratedCurrents.First() },
                { "Width", 135 * MmToFeet },
                { "Height", 104 * MmToFeet }
            });
        }
    }
}
