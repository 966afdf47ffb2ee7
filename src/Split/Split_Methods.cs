/*
 * Converts a list of selected busway elements into detailed ones. Each cable tray is deleted and
 * rebuilt as a connected chain of straight family instances of the configured material. Each
 * family instance is switched to the same-named type in the matching LOD300 family. The
 * constructor reads the current settings and picks the straight symbol. split() first measures the
 * straight's allowed lengths by placing and deleting a temporary instance, then handles each id.
 * Because it creates, deletes and modifies elements, it must run inside an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using System.Linq;

namespace DRAVEVIO.Tools.Busway.Split
{
   public class Split_Methods
    {
        /// <summary>
        /// Ids handled in list order by split; ids of other element kinds are ignored.
        /// </summary>
        List<ElementId> ElementIds;
        /// <summary>
        /// Required parameters – Document
        /// </summary>
        Document doc;
        /// <summary>
        /// Maximum and minimum straight lengths in internal units, read from the straight's L2 and
        /// L1 parameters; they stay zero until FindMinAndMaxLength runs.
        /// </summary>
        double straights_Max_L;
        double straights_Min_L;
        SettingsModel currentSetting;
        /// <summary>
        /// First fitting symbol whose name contains both the fixed text and MatPrefix; null when
        /// none matches.
        /// </summary>
        FamilySymbol straightSymbol;
        List<FamilySymbol> fittingSymbols;
        string MatPrefix;

        public Split_Methods(Document doc, List<ElementId> elementIds)
        {
            ElementIds = elementIds;
            this.doc = doc;
            currentSetting = RibbonContext.CurrentSetting;
            // The underscore is appended so the match needs the prefix followed by an underscore,
            // not just the prefix anywhere.
            MatPrefix = currentSetting.MatPrefix + "_";
            fittingSymbols = HelperMethods.GetFittingSymbols(doc);
            straightSymbol = fittingSymbols.Where(x => x.Name.Contains("Straight Unit W Outlet") && x.Name.Contains(MatPrefix)).FirstOrDefault();
        }

        public void split()
        {
            // This must come before the loop, because calculateLength depends on the lengths it
            // sets.
            FindMinAndMaxLength();
            foreach (ElementId id in ElementIds)
            {
                Element element = doc.GetElement(id);
                if (element is CableTray)
                {
                    splitCableTray((CableTray)element);
                }
                else if (element is FamilyInstance)
                {
                    splitFamilyInstance((FamilyInstance)element);
                }
            }
        }

        public void FindMinAndMaxLength()
        {
            XYZ insertPoint_000 = new XYZ(0, 0, 0);
            if (!straightSymbol.IsActive) straightSymbol.Activate();
            // A temporary instance at the origin exists only so its L2 and L1 values can be read;
            // it is deleted straight after.
            FamilyInstance straightFI = doc.Create.NewFamilyInstance(insertPoint_000, straightSymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            straights_Max_L = straightFI.LookupParameter("L2").AsDouble() ;
            straights_Min_L = straightFI.LookupParameter("L1").AsDouble();
            doc.Delete(straightFI.Id);
            doc.Regenerate();
        }

        /// <summary>
        /// change fitting type from LOD100 to LOD300
        /// </summary>
        /// <param name="fi"></param>
        public void splitFamilyInstance(FamilyInstance fi)
        {
            // If the family name has no "LOD100", the name is unchanged and the lookup can return
            // the current symbol again.
            string newFamilyName = fi.Symbol.FamilyName.Replace("LOD100", "LOD300");
            // The target must have the same type name as the current symbol; with no match the
            // instance is left as it is.
            FamilySymbol newSymbol = fittingSymbols.Where(x => x.FamilyName == newFamilyName && x.Name==fi.Symbol.Name).FirstOrDefault();
            if (newSymbol != null)
            {
                if (!newSymbol.IsActive) newSymbol.Activate();
                fi.Symbol = newSymbol;
                HelperMethods.ChangeRatedCurrentParam(fi);
                // The model is regenerated after each parameter change, so the next step reads
                // updated values.
                doc.Regenerate();
                HelperMethods.ChangeElbowParameters(fi, false);
                doc.Regenerate();
            }
        }

        /// <summary>
        /// split cable tray into strights with lod300
        /// </summary>
        /// <param name="cableTray"></param>
        public void splitCableTray(CableTray cableTray)
        {
            // The length, geometry and neighbours are captured first, because the tray is deleted
            // below.
            double length = cableTray.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble();
            LocationCurve cableTrayLocationCurve = cableTray.Location as LocationCurve;
            Curve curve = cableTrayLocationCurve.Curve;
            XYZ ptS = curve.GetEndPoint(0);
            XYZ ptE = curve.GetEndPoint(1);
            XYZ segDir = (ptE - ptS).Normalize();
            ElementId cableTrayElementId = cableTray.Id;
            double extraRotation = CableTrayExtraRotation(cableTray);
            Connector preConnector;
            Connector nextConnector;
            // The neighbours' connectors are taken before deletion, since deleting the tray
            // removes its connections.
            GetOtherConnectors(cableTray, out preConnector, out nextConnector);
            doc.Delete(cableTray.Id);
            doc.Regenerate();
            // Remaining length, next start point and the connector the next straight attaches to;
            // the first straight attaches to the tray's former start neighbour.
            double sectionLength = length;
            XYZ insertPoint = ptS;
            Connector totalPreConnector = preConnector;
            while (true)
            {
                // Example with max 10 and min 2: 25 gives 10, leaving 15; that gives 10, leaving
                // 5; 5 is returned whole, so the pieces are 10, 10 and 5. A remainder of 11 gives
                // 6 and then 5.
                double straightLength = calculateLength(sectionLength);
                if (straightLength == 0)
                {
                    // By this point the original tray has already been deleted.
                    throw new Exception(string.Format("The split process failed!\nThere is a straight segment shorter than the minimum length.\n" +
                        "ElementId:{0}", cableTrayElementId));
                }
                sectionLength -= straightLength;
                FamilyInstance Section = InsertStraight(straightLength, insertPoint, segDir, extraRotation, totalPreConnector);
                // The next straight starts at the far end of this one, and the connector nearest
                // that point becomes its predecessor.
                insertPoint = insertPoint + segDir * straightLength;
                totalPreConnector = HelperMethods.GetNearestConnector(Section, insertPoint);
                // This ends once the last piece used up the whole remainder; the chain's end is
                // then joined to the tray's former end neighbour, if there was one.
                if (sectionLength <= 0)
                {
                    if (totalPreConnector != null && nextConnector != null)
                    {
                        totalPreConnector.ConnectTo(nextConnector);
                    }
                    break;
                }

            }
        }

        /// <summary>
        /// insert a straight to document
        /// </summary>
        /// <param name="Length"></param>
        /// <param name="insertionPoint"></param>
        /// <param name="targetDir"></param>
        /// <param name="extraRotation"></param>
        /// <param name="preConnector"></param>
        /// <returns>new straight</returns>
        FamilyInstance InsertStraight(double Length, XYZ insertionPoint, XYZ targetDir, double extraRotation, Connector preConnector)
        {
            if (!straightSymbol.IsActive) straightSymbol.Activate();
            // The straight is placed with its default orientation and then rotated about the
            // insertion point.
            FamilyInstance fi = doc.Create.NewFamilyInstance(insertionPoint, straightSymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            doc.Regenerate();
            // --- 1) GET FIRST CONNECTOR STATE ---
            Connector c0 = HelperMethods.GetNearestConnector(fi, insertionPoint);
            if (c0 == null) throw new InvalidOperationException("Union family has no MEP connectors.");
            XYZ c0Dir = c0.CoordinateSystem.BasisZ;

            // --- 2) ALIGN c0Dir WITH targetDir ---
            double angleToTarget = HelperMethods.AngleBetween(c0Dir, -targetDir);
            XYZ axis1 = c0Dir.CrossProduct(-targetDir);

            // Rotate if needed
            if (!axis1.IsZeroLength() && Math.Abs(angleToTarget) > 1e-6)
            {
                axis1 = axis1.Normalize();

                XYZ rot1Point = insertionPoint;
                Autodesk.Revit.DB.Line rot1Axis = Autodesk.Revit.DB.Line.CreateBound(rot1Point, rot1Point + axis1);

                ElementTransformUtils.RotateElement(doc, fi.Id, rot1Axis, angleToTarget);
                doc.Regenerate();
            }

            // --- 3) CHECK DIRECTION AFTER ROT1 ---
            c0 = HelperMethods.GetNearestConnector(fi, insertionPoint);
            XYZ c0DirAfterRot1 = c0.CoordinateSystem.BasisZ.Normalize();
            // Still pointing along the run means the vectors were anti-parallel, so the straight
            // is flipped half a turn about the connector's Y axis.
            if (c0DirAfterRot1.IsAlmostEqualTo(targetDir))
            {
                XYZ rot2Point = insertionPoint;
                XYZ rot2Axis = c0.CoordinateSystem.BasisY;
                Autodesk.Revit.DB.Line rot2 = Autodesk.Revit.DB.Line.CreateBound(rot2Point, rot2Point + rot2Axis);
                ElementTransformUtils.RotateElement(doc, fi.Id, rot2, Math.PI);
                doc.Regenerate();
            }

            // --- 4) ADDITIONAL ROTATION ---
            if (Math.Abs(extraRotation) > 1e-9)
            {
                XYZ rot3Point = insertionPoint;
                // This turn about the run axis sets the cross-section's orientation from
                // CableTrayExtraRotation.
                Autodesk.Revit.DB.Line rot3Axis = Autodesk.Revit.DB.Line.CreateBound(rot3Point, rot3Point + targetDir);
                ElementTransformUtils.RotateElement(doc, fi.Id, rot3Axis, extraRotation);
            }
            // Length and height are set after orientation, in internal units; Height comes from
            // the current settings.
            fi.LookupParameter("L").Set(Length);
            fi.LookupParameter("Height").Set(currentSetting.Height);
            Connector c1 = HelperMethods.GetNearestConnector(fi, insertionPoint);
            // The straight is joined to the previous straight, or to the former start neighbour;
            // with no predecessor it stays unconnected.
            if (c1 != null && preConnector!=null)
            {
                preConnector.ConnectTo(c1);
            }
          
            doc.Regenerate();
            return fi;

        }
        /// <summary>
        /// For a vertical tray, this returns the angle between the tray's CurveNormal and the X
        /// axis, from 0 to π. Otherwise it returns a quarter turn when the tray width equals the
        /// settings width within 1e-6, and zero when it does not.
        /// </summary>
        double CableTrayExtraRotation(CableTray cabletray)
        {
            LocationCurve cableTrayLocationCurve = cabletray.Location as LocationCurve;
            Curve curve = cableTrayLocationCurve.Curve;
            XYZ curveStart = curve.GetEndPoint(0);
            XYZ curveEnd = curve.GetEndPoint(1);
            XYZ cableTrayDirection = (curveEnd - curveStart).Normalize();
            if (cableTrayDirection.CrossProduct(XYZ.BasisZ).IsZeroLength())
            {
                return cabletray.CurveNormal.AngleTo(XYZ.BasisX);
            }
            else
            {
                double widthType = cabletray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_TYPE_PARAM).AsDouble();
                if (Math.Abs(widthType - currentSetting.Width) < 1e-6)
                {
                    return Math.PI / 2;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// connector0 gets the foreign connector joined at the curve start and connector1 the one
        /// at the curve end; each stays null when that end is unconnected.
        /// </summary>
        void GetOtherConnectors(CableTray cableTray, out Connector connector0, out Connector connector1)
        {
            connector0 = null;
            connector1 = null;
            LocationCurve cableTrayLocationCurve = cableTray.Location as LocationCurve;
            Curve curve = cableTrayLocationCurve.Curve;
            XYZ curveStart = curve.GetEndPoint(0);
            XYZ curveEnd = curve.GetEndPoint(1);
            Connector originConnector1 = HelperMethods.GetNearestConnector(cableTray, curveStart);
            if (originConnector1.IsConnected)
            {
                // AllRefs includes the tray's own references, so those owned by the tray are
                // filtered out.
                connector0 = originConnector1.AllRefs.Cast<Connector>().Where(x => x.Owner.Id != cableTray.Id).FirstOrDefault();
            }
            Connector originConnector2 = HelperMethods.GetNearestConnector(cableTray, curveEnd);
            if (originConnector2.IsConnected)
            {
                connector1 = originConnector2.AllRefs.Cast<Connector>().Where(x => x.Owner.Id != cableTray.Id).FirstOrDefault();
            }
        }
        /// <summary>
        /// Full maximum pieces are cut while the rest can still hold a maximum plus a minimum
        /// piece. Between max and max+min, the halfway value is used, so a full piece cannot leave
        /// a stub below the minimum. A remainder up to max is returned whole. At or below min it
        /// returns 0, which the caller treats as failure.
        /// </summary>
        double calculateLength(double remainLength)
        {
            if (remainLength > straights_Max_L + straights_Min_L)
            {
                return straights_Max_L;
            }
            else if (remainLength > straights_Max_L && remainLength <= straights_Max_L + straights_Min_L)
            {
                return (straights_Max_L + straights_Min_L) / 2;
            }
            else if (remainLength <= straights_Min_L)
            {
                return 0;
            }
            else
            {
                return remainLength;
            }
        }
    }
}
