/*
 * Shared helpers for the busway tests: opening a fresh project with a "1000 A" / "Copper" setting,
 * running an IExternalCommand with or without capturing console output, finding and placing family
 * instances in their own transactions, sketching a basic run, and reading a run back as element
 * descriptions. The assembly turns off test parallelization because these helpers and the commands
 * share static state: the RibbonContext settings, CmdSketch.CableTrayType and Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using DRAVEVIO.Tools.Busway;
using RevitStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Tools.Busway.Tests
{
    /// <summary>
    /// The stand-in project with the busway content, a "1000 A" / "Copper" setting active, and the commands run as Revit runs them.
    /// </summary>
    internal static class TestModel
    {
        /// <summary>
        /// Multiplying a length in millimetres by Mm gives feet, and Describe divides by it to
        /// print millimetres.
        /// </summary>
        public const double Mm = BuswayContent.MmToFeet;

        // What Cmd_SaveSetting leaves for a new setting
        public static UIDocument Open(string rating = "1000 A")
        {
            // Both static settings are reset for each opened document, so a test starts from the
            // given rating and Copper whatever an earlier test left behind.
            RibbonContext.CurrentSetting = new SettingsModel { RatingStr = rating, MaterialStr = "Copper" };
            RibbonContext.ActiveSetting = RibbonContext.CurrentSetting.Clone();
            return new UIDocument(BuswayContent.Open());
        }

        public static Result Run(IExternalCommand command, UIDocument uidoc)
        {
            string message = null;
            // Each run gets a new ElementSet and a null message, and any message the command sets
            // is dropped.
            return command.Execute(new ExternalCommandData(new UIApplication(uidoc)), ref message, new ElementSet());
        }

        public static Result Run(IExternalCommand command, UIDocument uidoc, out string dialog)
        {
            // Console output is redirected so that what the command prints becomes the dialog
            // text, and the finally block restores the writer and fills dialog even when the
            // command throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return Run(command, uidoc);
            }
            finally
            {
                Console.SetOut(console);
                dialog = output.ToString();
            }
        }

        public static List<T> All<T>(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        public static FamilyInstance FeedUnit(Document doc) => All<FamilyInstance>(doc).First(f => f.Symbol.Name == "Cu_Flanged End");

        public static FamilyInstance Place(Document doc, string symbolName, XYZ point)
        {
            using (Transaction transaction = new Transaction(doc, "Place"))
            {
                transaction.Start();
                FamilySymbol symbol = All<FamilySymbol>(doc).First(s => s.Name == symbolName);
                // The symbol is activated inside the same transaction before NewFamilyInstance
                // uses it.
                symbol.Activate();
                FamilyInstance instance = doc.Create.NewFamilyInstance(point, symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                transaction.Commit();
                return instance;
            }
        }

        // A LOD100 run from the feed unit: a tray along X, an elbow, a tray along Y (lengths in mm).
        public static CableTray SketchRun(Document doc, double length1, double length2)
        {
            CmdSketch.CableTrayType = HelperMethods.GetCableTrays(doc, "Channel Cable Tray").First();
            Sketch_Route route = new Sketch_Route(doc);
            route.InitializeStartElement(FeedUnit(doc));
            // The corner lies length1 mm along +X from the feed unit's connector, and the second
            // tray runs length2 mm along +Y from there, so 7000 and 4000 give the trays that Chain
            // reports as 7000 and 4000.
            XYZ corner = route.LastConnector.Origin + length1 * Mm * XYZ.BasisX;
            route.CreateCableTray(corner);
            route.CreateCableTray(corner + length2 * Mm * XYZ.BasisY);
            // Returns the first tray the collector finds, which the split tests pick as their
            // target.
            return All<CableTray>(doc).First();
        }

        // The run element by element from the feed unit; joined connectors must coincide.
        public static List<string> Chain(Document doc)
        {
            List<string> run = new List<string>();
            Element previous = null;
            Element current = FeedUnit(doc);
            while (current != null)
            {
                run.Add(Describe(current));
                // Of the connectors joined to the current element, those owned by the previous
                // element are dropped so the walk never steps back, and the element's own are
                // skipped; the first one left belongs to the next element, or there is none at the
                // end of the run.
                Connector next = HelperMethods.GetConnectors(current).SelectMany(c => c.AllRefs.Cast<Connector>().Where(r => r.Owner.Id != previous?.Id))
                    .FirstOrDefault(r => r.Owner.Id != current.Id);
                if (next != null)
                {
                    // The next connector must have exactly one joined connector, which Single
                    // enforces by throwing otherwise, and the two must lie within 1e-6 ft of each
                    // other.
                    Assert.True(next.AllRefs.Cast<Connector>().Single().Origin.DistanceTo(next.Origin) < 1e-6);
                }
                previous = current;
                current = next?.Owner;
            }
            return run;
        }

        public static string Describe(Element element)
        {
            if (element is CableTray tray)
            {
                // Length, width and height are converted from feet to millimetres and rounded to
                // whole numbers, for example "tray 7000 x 135 x 129".
                return string.Format("tray {0:0} x {1:0} x {2:0}", tray.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() / Mm,
                    tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble() / Mm, tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble() / Mm);
            }
            Parameter length = element.LookupParameter("L");
            // Elements with an "L" parameter are straight units, described by their length, and
            // all other elements by their symbol's family name.
            return length != null ? string.Format("straight {0:0}", length.AsDouble() / Mm) : ((FamilyInstance)element).Symbol.FamilyName;
        }
    }
}
