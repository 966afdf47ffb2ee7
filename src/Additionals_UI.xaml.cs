/*
 * Dialog that lets the user pick one busway fitting kind (flatwise, edgewise or combination
 * offset, or a tee) and then places LOD300 instances of the matching family type again and again
 * until the user cancels. The click handler filters the fitting types gathered at construction,
 * activates the chosen type and runs the Revit placement prompt in a loop. A DocumentChanged
 * handler is attached only while a prompt is open; it records the new family instance and ends the
 * prompt, so parameters can be set on that instance before the next pass. The shared isAutoCancel
 * flag tells that automatic end apart from the user pressing Escape.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace DRAVEVIO.Tools.Busway
{
    public partial class Additionals_UI : Window
    {
        /// <summary>
        /// Gathered once in the constructor, so every Insert click filters this list instead of
        /// querying the document again.
        /// </summary>
        List<FamilySymbol> fittingSymbols;
        private Document doc;
        private UIDocument uidoc;
        private UIApplication uiapp;
        /// <summary>
        /// Set by OnDocumentChanged during a prompt and cleared at the start of each pass, so a
        /// null value after a prompt means nothing was placed.
        /// </summary>
        private FamilyInstance InsertedInstance;
        /// <summary>
        /// Becomes true once OnDocumentChanged has ended the prompt itself; the cancel handler
        /// reads it to keep looping, and it is reset at the end of each pass.
        /// </summary>
        bool isAutoCancel = false;

        public Additionals_UI(Document doc, UIApplication uiapp)
        {
            this.InitializeComponent();
            this.doc = doc;
            this.uiapp = uiapp;
            this.uidoc = uiapp.ActiveUIDocument;
            this.fittingSymbols = HelperMethods.GetFittingSymbols(doc);
            // Ratings above 5000 disable the Edgewise Tee choice from the start; the click handler
            // also refuses a rating of 6000 for that choice.
            if (RibbonContext.ActiveSetting.Rating > 5000)
            {
                rdbEdgeTee.IsEnabled = false;
            }
        }

        void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            string prefix = RibbonContext.ActiveSetting.MatPrefix + "_";
            // A type qualifies only if its family name contains LOD300 and its type name contains
            // the material prefix followed by an underscore; for example, a prefix of CU matches
            // type names containing CU_.
            IEnumerable<FamilySymbol> symbols = fittingSymbols.Where(x => x.FamilyName.Contains("LOD300") && x.Name.Contains(prefix));
            FamilySymbol symbol = null;
            if (rdbFlatOff.IsChecked.Value)
            {
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Flatwise offsets"));
            }
            else if (rdbEdgeOff.IsChecked.Value)
            {
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Edgewise offsets"));
            }
            else if (rdbCmbOff1.IsChecked.Value)
            {
                // The trailing underscore keeps this from matching the Combination offsets 2
                // family, which has a space and a digit at that point instead.
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Combination offsets_"));
            }
            else if (rdbCmbOff2.IsChecked.Value)
            {
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Combination offsets 2"));
            }
            else if (rdbFlatTee.IsChecked.Value)
            {
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Flatwise Tee"));
            }
            else if (rdbEdgeTee.IsChecked.Value)
            {
                if (RibbonContext.ActiveSetting.Rating == 6000)
                {
                    MessageBox.Show("6000A is not supported for Edgewise Tee");
                    return;
                }
                // The rating picks the family size: 2500 or below uses the 2500A family, and any
                // other accepted rating uses 3200A, so a rating of 4000 picks 3200A.
                if (RibbonContext.ActiveSetting.Rating <= 2500)
                {
                    symbol = symbols.FirstOrDefault(x => x.Name.Contains("Edgewise Tee") && x.FamilyName.Contains("2500A"));
                }
                else
                {
                    symbol = symbols.FirstOrDefault(x => x.Name.Contains("Edgewise Tee") && x.FamilyName.Contains("3200A"));
                }
            }
            // If no type matches or no option is checked, nothing happens and the dialog stays
            // open.
            if (symbol != null)
            {
                // Each pass places at most one instance; the loop ends only through the break,
                // when the user cancels a prompt before anything has been placed.
                while (true)
                {
                    InsertedInstance = null;
                    // The dialog is closed before placement starts, and the loop keeps running
                    // inside this handler after the window is gone.
                    this.Close();
                    // A family type must be active before instances of it can be placed, and
                    // activating it changes the document, so it needs its own transaction.
                    if (!symbol.IsActive)
                    {
                        using (Transaction trans = new Transaction(doc, "Activate symbol"))
                        {
                            trans.Start();
                            symbol.Activate();
                            trans.Commit();
                        }
                    }
                    try
                    {
                        // The handler is attached only for the length of one prompt, so changes
                        // made at other times are not caught.
                        doc.Application.DocumentChanged += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
                        uidoc.PromptForFamilyInstancePlacement(symbol);
                    }
                    catch (OperationCanceledException)
                    {
                        // When the user presses Escape, isAutoCancel is still false and the loop
                        // ends; a cancel caused by OnDocumentChanged falls through so the placed
                        // instance can be finished.
                        if (!isAutoCancel)
                        {
                            break;
                        }
                    }
                    finally
                    {
                        // Removing a newly built delegate works because delegates to the same
                        // method on the same object compare equal.
                        doc.Application.DocumentChanged -= new System.EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
                    }
                    if (InsertedInstance != null)
                    {
                        HelperMethods.SetFamilyInstanceParameters(InsertedInstance, true, false);
                    }
                    // Reset so that the next prompt's cancel counts as the user's unless another
                    // instance is added first.
                    isAutoCancel = false;
                }
            }
        }

        /// <summary>
        /// Any added FamilyInstance becomes InsertedInstance, and if several arrive in one change
        /// the last one is kept. The escape is sent only on the first hit, so each prompt gets one
        /// automatic cancel.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            Document document = e.GetDocument();
            ICollection<ElementId> addedIds = e.GetAddedElementIds();
            foreach (ElementId newId in addedIds)
            {
                Element element = document.GetElement(newId);
                FamilyInstance instance = element as FamilyInstance;
                if (instance != null)
                {
                    InsertedInstance = instance;
                    if (!isAutoCancel) RevitKeyboard.SendEscToRevit();
                    isAutoCancel = true;
                }
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WindowHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left button is down; otherwise WPF throws.
            if (e.ButtonState == MouseButtonState.Pressed) this.DragMove();
        }
    }
}
