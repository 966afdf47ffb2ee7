/*
 * Extends a busway route one cable tray at a time from a running end, LastConnector.
 * InitializeStartElement must succeed first, since the other methods read LastConnector. Each
 * CreateCableTray opens its own transaction and sizes the tray from RibbonContext.ActiveSetting.
 * It joins the tray straight or through an elbow, then moves LastConnector to the tray's far end.
 * The buffer methods draw one such tray straight out of a connector that is not a tray's.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Linq;

namespace DRAVEVIO.Tools.Busway
{
    public class Sketch_Route
    {
        private Document doc;
        public bool isInitialized;
        /// <summary>
        /// True when the start tray's width equals the setting's Height, within 1e-6 ft. New trays
        /// then swap the two: a start tray 104 mm wide with a setting Height of 104 mm gives width
        /// 104 and takes height from the setting's Width.
        /// </summary>
        public bool CT_isWHReversed;
        public Connector LastConnector { get; set; }

        public Sketch_Route(Document doc)
        {
            this.doc = doc;
        }

        public bool InitializeStartElement(Element element)
        {
            LastConnector = HelperMethods.GetConnectors(element).FirstOrDefault(c => !c.IsConnected);
            // A start element whose connectors are all connected gives false, and isInitialized
            // stays false.
            if (LastConnector == null) return false;
            if (element is CableTray)
            {
                double width = element.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble();
                // This is only set for a tray start; any other start leaves the flag as it was,
                // which is false on a new instance.
                CT_isWHReversed = Math.Abs(width - RibbonContext.ActiveSetting.Height) < 1e-6;
            }
            isInitialized = true;
            return true;
        }

        public void CreateCableTray(XYZ point)
        {
            SettingsModel setting = RibbonContext.ActiveSetting;
            using (Transaction t = new Transaction(doc, "Create Cable Tray"))
            {
                t.Start();
                XYZ startPoint = LastConnector.Origin;
                CableTray tray = CableTray.Create(doc, CmdSketch.CableTrayType.Id, startPoint, point, ElementId.InvalidElementId);
                tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).Set(CT_isWHReversed ? setting.Height : setting.Width);
                tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).Set(CT_isWHReversed ? setting.Width : setting.Height);
                Connector startConnector = HelperMethods.GetNearestConnector(tray, startPoint);

                // A tray leaving exactly in the direction the end connector faces is joined
                // directly. Any other direction, including straight back, goes through an elbow.
                if ((point - startPoint).Normalize().IsAlmostEqualTo(LastConnector.CoordinateSystem.BasisZ))
                {
                    LastConnector.ConnectTo(startConnector);
                }
                else
                {
                    FamilyInstance elbow = doc.Create.NewElbowFitting(LastConnector, startConnector);
                    HelperMethods.ChangeRatedCurrentParam(elbow);
                    doc.Regenerate();
                    HelperMethods.ChangeElbowParameters(elbow, false);
                }
                // The tray's connector at point becomes the new end, so the next call continues
                // from it.
                LastConnector = HelperMethods.GetNearestConnector(tray, point);
                t.Commit();
            }
        }

        public void CreateStartBufferifNeeded()
        {
            if (LastConnector.Owner is CableTray) return;
            // Nothing is added when the route already ends on a tray. Otherwise a tray of
            // CmdSketch.bufferLength runs straight out of the connector.
            CreateCableTray(LastConnector.Origin + CmdSketch.bufferLength * LastConnector.CoordinateSystem.BasisZ);
        }

        public void CreateEndBufferifNeeded(double z)
        {
            if (LastConnector.Owner is CableTray) return;
            XYZ origin = LastConnector.Origin;
            XYZ direction = LastConnector.CoordinateSystem.BasisZ;
            double length = CmdSketch.bufferLength;
            // a vertical end meets the main route on its level when that level lies ahead
            if (direction.CrossProduct(XYZ.BasisZ).IsZeroLength() && (z - origin.Z) * direction.Z > 0)
            {
                // Example: a connector at Z 10 facing down with z = 4 gives (4 − 10)·(−1) = 6 > 0,
                // so the tray is 6 ft long and ends at Z 4. With z = 12 the product is −2, and
                // bufferLength is kept.
                length = Math.Abs(z - origin.Z);
            }
            CreateCableTray(origin + length * direction);
        }
    }
}
