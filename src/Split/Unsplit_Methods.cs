/*
 * Turns detailed busway elements in a Revit document back into simple cable tray runs. UnSplit
 * walks the given ids twice. In the first pass, each cable tray fitting whose type name contains
 * "Straight Unit" is replaced, together with any tray segments at its ends, by one new tray of the
 * busway tray type. In the second pass, the other fittings are moved from their LOD300 family to
 * the LOD100 type of the same name. Size and type prefix come from the ribbon settings read in the
 * constructor.
 */
namespace DRAVEVIO.Tools.Busway.Split
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Structure;
    using static DRAVEVIO.Tools.Busway.HelperMethods;

    public class Unsplit_Methods
    {
        private List<ElementId> ElementIds;
        private Document doc;
        private double straights_Max_L;
        private double straights_Min_L;
        private SettingsModel currentSetting;

        private FamilySymbol straightSymbol;
        private List<FamilySymbol> fittingSymbols;

        private string MatPrefix;
        private CableTrayType trayType;
        public Unsplit_Methods(Document doc, List<ElementId> elementIds)
        {
            ElementIds = elementIds;
            this.doc = doc;
            currentSetting = RibbonContext.CurrentSetting;
            MatPrefix = currentSetting.MatPrefix + "_";
            // Picks the first Channel Cable Tray type whose name contains both the prefix with its
            // underscore (for prefix "AB", "AB_") and "Busway"; CreateCableTray relies on such a
            // type existing.
            trayType = HelperMethods.GetCableTrays(doc, "Channel Cable Tray").FirstOrDefault(x => x.Name.Contains(MatPrefix) && x.Name.Contains("Busway"));
            fittingSymbols = HelperMethods.GetFittingSymbols(doc);
        }

        /// <summary>
        /// Every straight unit is merged in a full pass before any fitting type is swapped.
        /// </summary>
        public void UnSplit()
        {
            foreach (var id in ElementIds)
            {
                var element = doc.GetElement(id);
                if (element is FamilyInstance fi && GetIdIntegerValue(element.Category.Id) == (int)BuiltInCategory.OST_CableTrayFitting)
                {
                    if (fi.Symbol.Name.Contains("Straight Unit"))
                    {
                        UnsplitStraight(fi);
                    }
                }
            }
            foreach (var id in ElementIds)
            {
                var element = doc.GetElement(id);
                if (element is FamilyInstance fi && GetIdIntegerValue(element.Category.Id) == (int)BuiltInCategory.OST_CableTrayFitting)
                {
                    if (!fi.Symbol.Name.Contains("Straight Unit"))
                    {
                        UnsplitFitting(fi);
                    }
                }
            }
        }

        public void UnsplitFitting(FamilyInstance fi)
        {
            // The replacement is looked up by family name with LOD300 swapped for LOD100 and by
            // the identical type name; if none matches, the instance is left untouched.
            var newFamilyName = fi.Symbol.FamilyName.Replace("LOD300", "LOD100");

            var newSymbol = fittingSymbols
                .Where(x => x.FamilyName == newFamilyName && x.Name == fi.Symbol.Name)
                .FirstOrDefault();
            if (newSymbol != null)
            {
                // A symbol must be active before assignment; the instance is regenerated after the
                // rated-current update and again after the elbow update.
                if (!newSymbol.IsActive) newSymbol.Activate();
                fi.Symbol = newSymbol;
                ChangeRatedCurrentParam(fi);
                doc.Regenerate();
                ChangeElbowParameters(fi, false);
                doc.Regenerate();
            }
        }
        /// <summary>
        /// Removes a straight unit and merges it with adjacent tray segments into one new tray. For
        /// example, tray A from 0 to 2, unit from 2 to 5 and tray B from 5 to 8 give one tray from
        /// 0 to 8, reconnected to what A and B were joined to at 0 and 8.
        /// </summary>
        public void UnsplitStraight(FamilyInstance fi)
        {
            var connectors = fi.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
            var connector0 = connectors.FirstOrDefault();
            var connector1 = connectors.LastOrDefault();
            // The neighbour at each end is the first connected connector belonging to another
            // element, or null when that end is open.
            var preConnected0 = connector0.AllRefs.Cast<Connector>().FirstOrDefault(x => x.Owner.Id != fi.Id);
            var preConnected1 = connector1.AllRefs.Cast<Connector>().FirstOrDefault(x => x.Owner.Id != fi.Id);

            var startDir = connector0.CoordinateSystem.BasisX;

            var P0 = connector0.Origin;
            var P1 = connector1.Origin;



            doc.Delete(fi.Id);
            if (preConnected0 is Connector && preConnected0.Owner is CableTray traySeg0)
            {
                // When the neighbour is a tray, the new run extends to that tray's far connector,
                // the tray is deleted, and the element joined at its far end (or null) becomes the
                // neighbour to reconnect.
                var otherconnector = traySeg0.ConnectorManager.Connectors.Cast<Connector>().Where(x => x.Id != preConnected0.Id).FirstOrDefault();
                P0 = otherconnector.Origin;
                var otherRefconnector = otherconnector.AllRefs.Cast<Connector>().Where(x => x.Owner.Id != otherconnector.Owner.Id).FirstOrDefault();
                doc.Delete(preConnected0.Owner.Id);
                preConnected0 = otherRefconnector;
            }
            if (preConnected1 is Connector && preConnected1.Owner is CableTray traySeg1)
            {
                var otherconnector = traySeg1.ConnectorManager.Connectors.Cast<Connector>().Where(x => x.Id != preConnected1.Id).FirstOrDefault();
                P1 = otherconnector.Origin;
                var otherRefconnector = otherconnector.AllRefs.Cast<Connector>().Where(x => x.Owner.Id != otherconnector.Owner.Id).FirstOrDefault();
                doc.Delete(preConnected1.Owner.Id);
                preConnected1 = otherRefconnector;
            }
            var tray = CreateCableTray(P0, P1, startDir);

            if (preConnected0 != null)
            {
                var con = HelperMethods.GetNearestConnector(tray, P0);
                con.ConnectTo(preConnected0);
            }
            if (preConnected1 != null)
            {
                var con = HelperMethods.GetNearestConnector(tray, P1);
                con.ConnectTo(preConnected1);
            }
            doc.Regenerate();



        }

        public CableTray CreateCableTray(XYZ P0, XYZ P1, XYZ normalDir)
        {


            var tray = CableTray.Create(doc, trayType.Id, P0, P1, ElementId.InvalidElementId);

            XYZ dir = (P1 - P0).Normalize();
            double height = currentSetting.Height;
            double width = currentSetting.Width;
            double angle = 0;
            // A vertical run is turned about its own axis by the unsigned angle between the hint
            // and global X; a hint along Y gives a quarter turn.
            if (dir.CrossProduct(XYZ.BasisZ).IsZeroLength())
            {
                angle = normalDir.AngleTo(XYZ.BasisX);
            }
            else
            {
                // For a non-vertical run with a vertical hint, the configured width and height are
                // swapped.
                if (normalDir.CrossProduct(XYZ.BasisZ).IsZeroLength())
                {
                    height = currentSetting.Width;
                    width = currentSetting.Height;

                }


            }

            tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)?.Set(height);
            tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM)?.Set(width);
            if (angle != 0)
            {
                Line axis = Line.CreateBound(P0, P1);
                ElementTransformUtils.RotateElement(doc, tray.Id, axis, angle);
            }
            doc.Regenerate();
            return tray;
        }

    }
}
