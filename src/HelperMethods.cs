/*
 * Static helpers used by the busway tools to read and change a Revit document. They find cable
 * tray types and fitting symbols, and delete elements or place a family instance inside their own
 * transactions. They size placed instances and elbows from RibbonContext.ActiveSetting and from
 * DataClass elbow data. They also walk connector links to collect connected cable tray elements,
 * and compute centres and angles. The parameter setters can open their own transaction or join one
 * the caller already holds. That is why PlaceFamilyInstanceOnRef calls SetFamilyInstanceParameters
 * with isNewTransaction false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace DRAVEVIO.Tools.Busway
{
    public static class HelperMethods
    {
        public static List<CableTrayType> GetCableTrays(Document doc, string targetTypeName)
        {
            FilteredElementCollector cableTrays = new FilteredElementCollector(doc).OfClass(typeof(CableTrayType));
            // The match is a case-sensitive substring test on the type name, so every tray type
            // whose name contains targetTypeName is returned, not just an exact match.
            List<CableTrayType> cableTrayTypes = cableTrays.Cast<CableTrayType>().Where<CableTrayType>(t => t.Name.Contains(targetTypeName)).ToList<CableTrayType>();
            return cableTrayTypes;
        }

        public static List<FamilySymbol> GetFittingSymbols(Document doc)
        {
            FilteredElementCollector symbols = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol));
            // OfClass and OfCategory are chained on the same collector, so only family types that
            // are also in the cable tray fitting category remain.
            List<FamilySymbol> fittingSymbols = symbols.OfCategory(BuiltInCategory.OST_CableTrayFitting).Cast<FamilySymbol>().ToList();
            return fittingSymbols;
        }

        public static List<ModelCurve> createModelLine(Document doc, List<Line> lines)
        {
            List<ModelCurve> modelCurves = new List<ModelCurve>();
            try
            {
                foreach (var line in lines)
                {
                    XYZ origin = line.Origin;
                    // Crossing the direction with a skewed copy of itself gives a vector
                    // perpendicular to the line. A plane with that normal through the origin
                    // contains the whole line, which NewModelCurve requires of its sketch plane.
                    XYZ normal = line.Direction.CrossProduct(line.Direction.Add(new XYZ(1, 1, 1)));
                    Plane geomPlane = Plane.CreateByNormalAndOrigin(normal, origin);
                    SketchPlane sketch = SketchPlane.Create(doc, geomPlane);
                    ModelCurve modelCurve = doc.Create.NewModelCurve(line, sketch);
                    modelCurves.Add(modelCurve);
                }
            }
            catch (Exception)
            {
            }

            return modelCurves;
        }

        public static void DeleteElementsMethod(Document doc, ICollection<ElementId> elementIds)
        {
            // Any exception is rethrown before Commit, so the transaction is disposed while still
            // started and Revit rolls the deletion back.
            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Delete Elements");
                try
                {
                    doc.Delete(elementIds);
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
                transaction.Commit();
            }
        }

        public static XYZ GetFaceCenter(Face face)
        {
            BoundingBoxUV bb = face.GetBoundingBox();
            UV min = bb.Min;
            UV max = bb.Max;
            UV centerUV = new UV((min.U + max.U) / 2, (min.V + max.V) / 2);// average the U and V
            XYZ facecenter = face.Evaluate(centerUV);
            return facecenter;
        }

        public static XYZ GetElementCenter(Element element)
        {
            BoundingBoxXYZ bb = element.get_BoundingBox(null);
            XYZ min = bb.Min;
            XYZ max = bb.Max;
            XYZ center = new XYZ((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);
            return center;
        }

        public static FamilyInstance PlaceFamilyInstanceOnRef(Document doc, Reference reference, FamilySymbol symbol, XYZ point)
        {
            FamilyInstance fi = null;
            using (Transaction trans = new Transaction(doc, "Place Family"))
            {
                trans.Start();
                // Activating a symbol changes the document, so it is done after Start. A newly
                // loaded, inactive type cannot be placed until it is activated.
                if (!symbol.IsActive) symbol.Activate();
                fi = doc.Create.NewFamilyInstance(reference, point, XYZ.Zero, symbol);

                // The parameters are set inside this method's own open transaction, so no second
                // transaction is requested.
                SetFamilyInstanceParameters(fi, false, false);

                trans.Commit();
            }

            return fi;
        }

        /// <summary>
        /// When isInterchanged is true, Height and Width swap values, for instances whose local
        /// axes are turned a quarter turn. Each parameter is set only if the family has it. With
        /// the SettingsModel values, Width is 135 mm, about 0.443 ft.
        /// </summary>
        public static void SetFamilyInstanceParameters(FamilyInstance fi, bool isNewTransaction = false, bool isInterchanged = false)
        {
            bool isStart = false;
            Transaction transaction = null;

            // A transaction is opened only when the caller is not already inside one, and isStart
            // makes sure only a transaction opened here gets committed here.
            if (isNewTransaction)
            {
                transaction = new Transaction(fi.Document, "Change Params");
                transaction.Start();
                isStart = true;
            }

            ChangeRatedCurrentParam(fi);

            Parameter heightParam = fi.LookupParameter("Height");
            if (heightParam != null)
            {
                if (!isInterchanged)
                {
                    heightParam.Set(RibbonContext.ActiveSetting.Height);
                }
                else
                {
                    heightParam.Set(RibbonContext.ActiveSetting.Width);
                }
            }

            Parameter widthParam = fi.LookupParameter("Width");
            if (widthParam != null)
            {
                if (!isInterchanged)
                {
                    widthParam.Set(RibbonContext.ActiveSetting.Width);
                }
                else
                {
                    widthParam.Set(RibbonContext.ActiveSetting.Height);
                }
            }

            if (isStart)
            {
                transaction.Commit();
            }
        }

        public static void ChangeRatedCurrentParam(FamilyInstance fi)
        {
            Parameter ratedCurrentParam = fi.LookupParameter("Rated Current");
            if (ratedCurrentParam != null)
            {
                // Rated Current is a family-type parameter, so its allowed values are element ids
                // of the family's nested types rather than numbers.
                ISet<ElementId> v = fi.Symbol.Family.GetFamilyTypeParameterValues(ratedCurrentParam.Id);

                foreach (var item in v)
                {
                    var sym = fi.Document.GetElement(item);
                    // A nested type is chosen when its name equals the rating's text. A rating of
                    // 630 matches a type named "630". If no name matches, the parameter keeps its
                    // current value.
                    if (sym.Name == RibbonContext.ActiveSetting.Rating.ToString())
                    {
                        ratedCurrentParam.Set(item);
                        break;
                    }
                }
            }
        }

        public static void ChangeElbowParameters(FamilyInstance elbow, bool isNewTransaction = false)
        {
            bool isStart = false;
            Transaction transaction = null;

            if (isNewTransaction)
            {
                transaction = new Transaction(elbow.Document, "Change Params");
                transaction.Start();
                isStart = true;
            }

            double Rating = RibbonContext.ActiveSetting.Rating;

            ElbowProp ep = null;
            string elbowType = null;

            Parameter typeParam = elbow.LookupParameter("Elbow Type");
            // When the elbow has no Elbow Type parameter, a transaction opened above is still
            // committed before returning. Committing here keeps that transaction from being
            // disposed while still started.
            if (typeParam == null) { transaction?.Commit(); return; }
            elbowType = typeParam.AsString(); // Flatwise || Edgewise

            // Any type text that does not contain "Flatwise" is treated as Edgewise, and both
            // branches take the first ElbowProps entry with the active rating.
            if (elbowType.Contains("Flatwise"))
            {
                ep = DataClass.ElbowProps
                                .Where(x => x.Rating == Rating && x.Type == "Flatwise")
                                .FirstOrDefault();
            }
            else // Edgewise
            {
                ep = DataClass.ElbowProps
                                .Where(x => x.Rating == Rating && x.Type == "Edgewise")
                                .FirstOrDefault();
            }

            Parameter Xmin_Ymin = elbow.LookupParameter("Xmin_Ymin");
            if (Xmin_Ymin != null)
            {
                // ElbowProps lengths are in millimetres and Revit stores lengths in feet, so each
                // value is scaled by mmtoft. For example, 300 mm becomes about 0.984 ft.
                double lengthValue = ep.Xmin_Ymin * SettingsModel.mmtoft;
                Xmin_Ymin.Set(lengthValue);
            }

            Parameter Xstd_Ystd = elbow.LookupParameter("Xstd_Ystd");
            if (Xstd_Ystd != null)
            {
                double lengthValue = ep.Xstd_Ystd * SettingsModel.mmtoft;
                Xstd_Ystd.Set(lengthValue);
            }

            if (isStart)
            {
                transaction.Commit();
            }
        }

        // Yardımcı metot: connector'ları yield ile döndürür
        public static IEnumerable<Connector> GetConnectors(Element e)
        {
            // The method is an iterator, so nothing runs until enumeration. A null element, or an
            // element that is neither an MEP curve nor a family instance with a connector manager,
            // yields an empty sequence.
            if (e == null) yield break;
            if (e is MEPCurve curve)
            {
                var conns = curve.ConnectorManager.Connectors;
                foreach (Connector c in conns)
                    yield return c;
            }
            else if (e is FamilyInstance fi)
            {
                if (fi.MEPModel != null && fi.MEPModel.ConnectorManager != null)
                {
                    var conns = fi.MEPModel.ConnectorManager.Connectors;
                    foreach (Connector c in conns)
                        yield return c;
                }
            }
        }

        public static Connector GetNearestConnector(Element e, XYZ point)
        {
            Connector nearest = null;
            double minDist = double.MaxValue;
            // A connector replaces the current one only when it is strictly closer, so on a tie
            // the first connector found wins. If the element has no connectors, null is returned.
            foreach (var c in GetConnectors(e))
            {
                double d = c.Origin.DistanceTo(point);
                if (d < minDist)
                {
                    minDist = d;
                    nearest = c;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The method is a breadth-first walk over physical connector links. The network list is
        /// both the result and the visited set, and the start element is always its first entry
        /// even if it is not a tray. When onlyCableTrayNetwork is true, other categories are
        /// neither added nor walked through.
        /// </summary>
        public static IList<ElementId> GetConnectedNetwork(Element start, bool onlyCableTrayNetwork = true)
        {
            Document doc = start?.Document;
            var network = new List<ElementId>();
            if (start == null) return network;

            var queue = new List<ElementId>();
            network.Add(start.Id);
            queue.Add(start.Id);

            while (queue.Count > 0)
            {
                ElementId currentId = queue.First();
                // Taking and removing the first entry makes the list behave as a first-in,
                // first-out queue, so elements come out in order of link distance from start.
                queue.Remove(currentId);
                Element currentElement = doc.GetElement(currentId);

                foreach (Connector conn in GetConnectors(currentElement))
                {
                    if (!conn.IsConnected) continue;

                    foreach (Connector refConn in conn.AllRefs)
                    {
                        if (refConn.Owner == null) continue;
                        // AllRefs can list connectors of the element itself, and skipping them
                        // keeps the walk from treating the element as its own neighbour.
                        if (refConn.Owner.Id == currentElement.Id) continue; // aynı elemanın connector'ı ise atla

                        Element neighbor = refConn.Owner;

                        if (onlyCableTrayNetwork && !IsCableTrayNetworkElement(neighbor))
                            continue;

                        if (!network.Contains(neighbor.Id))
                        {
                            network.Add(neighbor.Id);
                            queue.Add(neighbor.Id);
                        }
                    }
                }
            }

            return network;
        }

        private static bool IsCableTrayNetworkElement(Element e)
        {
            if (e?.Category == null) return false;
            // Built-in category ids are negative integers equal to the BuiltInCategory values, so
            // the parsed id can be compared directly with the casts below.
            int catId = GetIdIntegerValue(e.Category.Id);
            return catId == (int)BuiltInCategory.OST_CableTray || catId == (int)BuiltInCategory.OST_CableTrayFitting;
        }

        public static int GetIdIntegerValue(ElementId id)
        {
            // The id's text form is stripped of any braces and parsed as a base-10 integer.
            string stId = id.ToString().Replace("{", "").Replace("}", "");
            return int.Parse(stId);
        }

        /// <summary>
        /// İki vektör arasındaki açıyı (radyan cinsinden) döndürür.
        /// </summary>
        /// <param name="v1">İlk vektör</param>
        /// <param name="v2">İkinci vektör</param>
        /// <returns>Radyan cinsinden açı</returns>
        public static double AngleBetween(XYZ v1, XYZ v2)
        {
            XYZ u1 = v1.Normalize();
            XYZ u2 = v2.Normalize();
            double dot = u1.DotProduct(u2);
            XYZ cross = u1.CrossProduct(u2);
            // The cross product's length is |sin θ| for unit vectors, so atan2 returns an angle
            // from 0 to π, never negative. For (1,0,0) and (0,1,0), dot is 0 and the length is 1,
            // giving π/2.
            double sign = cross.GetLength();
            return Math.Atan2(sign, dot);
        }
    }
}
