/*
 * Dialog for placing LOD300 busway bends. The chosen option picks the horizontal or vertical bend
 * family and whether the bend is flatwise, and the click handler then loops through Revit
 * placement prompts until the user cancels. A DocumentChanged handler, attached only during each
 * prompt, records the new instance and ends the prompt. The click handler then sets the instance's
 * parameters in one transaction before prompting again, and isAutoCancel separates that automatic
 * end from a user Escape.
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
    public partial class Elbows_UI : Window
    {
        List<FamilySymbol> fittingSymbols;
        private Document doc;
        private UIDocument uidoc;
        private UIApplication uiapp;
        private FamilyInstance InsertedInstance;
        bool isAutoCancel = false;
        /// <summary>
        /// Set when a flatwise option is checked and passed to SetFamilyInstanceParameters for each
        /// placed bend.
        /// </summary>
        bool isFlatwise = false;

        public Elbows_UI(Document doc, UIApplication uiapp)
        {
            this.InitializeComponent();
            this.doc = doc;
            this.uiapp = uiapp;
            this.uidoc = uiapp.ActiveUIDocument;
            this.fittingSymbols = HelperMethods.GetFittingSymbols(doc);
        }

        void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            string prefix = RibbonContext.ActiveSetting.MatPrefix + "_";
            // Flatwise and edgewise options share one family per direction; candidates must have
            // Bend and LOD300 in the family name and the material prefix plus an underscore in the
            // type name.
            IEnumerable<FamilySymbol> symbols = fittingSymbols.Where(x => x.FamilyName.Contains("Bend") && x.FamilyName.Contains("LOD300") && x.Name.Contains(prefix));
            FamilySymbol symbol = null;
            if (rdbHorzFlatwise.IsChecked.Value || rdbHorzEdgewise.IsChecked.Value)
            {
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Horizontal"));
            }
            else if (rdbVertFlatwise.IsChecked.Value || rdbVertEdgewise.IsChecked.Value)
            {
                symbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Vertical"));
            }
            // Orientation is decided apart from direction: either flatwise option sets isFlatwise,
            // which changes only the parameters applied after placement.
            if (rdbVertFlatwise.IsChecked.Value || rdbHorzFlatwise.IsChecked.Value)
            {
                isFlatwise = true;
            }
            if (symbol != null)
            {
                // Each pass places at most one bend; only a user cancel with nothing placed
                // reaches the break.
                while (true)
                {
                    InsertedInstance = null;
                    this.Close();
                    // The type must be active before placement, and activating it needs a
                    // transaction of its own.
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
                        doc.Application.DocumentChanged += new System.EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
                        uidoc.PromptForFamilyInstancePlacement(symbol);
                    }
                    catch (OperationCanceledException)
                    {
                        // A user Escape leaves isAutoCancel false and ends the loop; an automatic
                        // cancel falls through so the new bend is finished.
                        if (!isAutoCancel)
                        {
                            break;
                        }
                    }
                    finally
                    {
                        doc.Application.DocumentChanged -= new System.EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(OnDocumentChanged);
                    }
                    if (InsertedInstance != null)
                    {
                        // Both parameter steps run in one transaction, so each placed bend is
                        // changed as one undoable step.
                        using (Transaction trans = new Transaction(doc, "modify symbol"))
                        {
                            trans.Start();
                            HelperMethods.SetFamilyInstanceParameters(InsertedInstance, false, isFlatwise);
                            // Regenerating between the steps lets ChangeElbowParameters read the
                            // instance with the first set of changes already applied.
                            doc.Regenerate();
                            HelperMethods.ChangeElbowParameters(InsertedInstance, false);
                            trans.Commit();
                        }
                    }
                    // Reset so the next prompt's cancel counts as the user's unless a new instance
                    // arrives first.
                    isAutoCancel = false;
                }
            }
        }

        /// <summary>
        /// Keeps the last added FamilyInstance and sends the escape only on the first hit, so each
        /// prompt is ended once.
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
