using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using RevitStandIn;

namespace DRAVEVIO.Tools.Busway.Example
{
    /// <summary>
    /// Revit's part, on the stand-in: opens a project with the busway content and runs the commands as the ribbon's buttons do.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The ribbon that makes the run setting is WPF and cannot run here: this is what Cmd_SaveSetting leaves for "1000 A" / "Copper".
            RibbonContext.CurrentSetting = new SettingsModel { RatingStr = "1000 A", MaterialStr = "Copper" };
            RibbonContext.ActiveSetting = RibbonContext.CurrentSetting.Clone();
            RibbonContext.ActiveSetting.num = 0;
            RibbonContext.ActiveSetting.id = Guid.NewGuid().ToString();
            RibbonContext.SavedSettings.Add(RibbonContext.ActiveSetting);

            Document doc = BuswayContent.Open();
            UIDocument uidoc = new UIDocument(doc);
            FamilyInstance feedUnit = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();

            // Sketch: the user picks the feed unit, a point on its guideline, a point on a guideline turning off it, then presses Esc.
            XYZ start = HelperMethods.GetConnectors(feedUnit).First().Origin;
            XYZ corner = start + 7000 * BuswayContent.MmToFeet * XYZ.BasisX;
            uidoc.Selection.Picks.Enqueue(() => new Reference(feedUnit, start));
            uidoc.Selection.Picks.Enqueue(() => BuswayContent.PickOnModelCurve(doc, corner));
            uidoc.Selection.Picks.Enqueue(() => BuswayContent.PickOnModelCurve(doc, corner + 4000 * BuswayContent.MmToFeet * XYZ.BasisY));
            Run("Sketch", new CmdSketch(), uidoc, feedUnit);

            // Split, then Un-split: the user picks the run's element next to the feed unit.
            uidoc.Selection.Picks.Enqueue(() => new Reference(doc.GetElement(HelperMethods.GetConnectedNetwork(feedUnit)[1]), start));
            Run("Split", new CmdSplit(), uidoc, feedUnit);
            uidoc.Selection.Picks.Enqueue(() => new Reference(doc.GetElement(HelperMethods.GetConnectedNetwork(feedUnit)[1]), start));
            Run("Un-split", new CmdUnsplit(), uidoc, feedUnit);
        }

        private static void Run(string button, IExternalCommand command, UIDocument uidoc, Element runElement)
        {
            string message = null;
            Result result = command.Execute(new ExternalCommandData(new UIApplication(uidoc)), ref message, new ElementSet());
            Console.WriteLine(button + ": " + result);
            foreach (ElementId id in HelperMethods.GetConnectedNetwork(runElement))
            {
                Console.WriteLine("  " + Describe(uidoc.Document.GetElement(id)));
            }
        }

        // Kind, family and type, length, width and height (mm)
        private static string Describe(Element element)
        {
            if (element is CableTray tray)
            {
                return string.Format("CableTray       {0,-60} L {1,5:0}  W {2,4:0}  H {3,4:0}", tray.Name,
                    Millimetres(tray.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH)), Millimetres(tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM)),
                    Millimetres(tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)));
            }
            FamilyInstance instance = (FamilyInstance)element;
            return string.Format("FamilyInstance  {0,-60} L {1,5}  W {2,4:0}  H {3,4:0}", instance.Symbol.FamilyName + " : " + instance.Symbol.Name,
                instance.LookupParameter("L") == null ? "-" : Millimetres(instance.LookupParameter("L")).ToString("0"),
                Millimetres(instance.LookupParameter("Width")), Millimetres(instance.LookupParameter("Height")));
        }

        private static double Millimetres(Parameter parameter) => parameter.AsDouble() / BuswayContent.MmToFeet;
    }
}
