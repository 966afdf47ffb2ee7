/*
 * Lets the user place the tap-off unit type that matches the active material prefix, again and
 * again, until the user cancels. Each loop pass activates the symbol if needed, then prompts for
 * placement with OnDocumentChanged attached. The handler records the new instance and sends Esc to
 * end that prompt, and isAutoCancel marks that Esc as self-sent so the loop keeps going. After
 * each placement, parameters are set on the recorded instance while the handler is detached.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Plumbing;

namespace DRAVEVIO.Tools.Busway
{
    /// <summary>
    /// Interaction logic for Tapoffs_UI.xaml
    /// </summary>
    public partial class Tapoffs_UI
    {
        private List<FamilySymbol> fittingSymbols;
        private Document doc;
        private Autodesk.Revit.UI.UIDocument uidoc;
        private Autodesk.Revit.UI.UIApplication uiapp;
        /// <summary>
        /// Set by the handler once it has sent Esc for the current prompt, and cleared at the end
        /// of each pass. The catch block uses it to tell a self-sent cancel from the user's.
        /// </summary>
        private bool isAutoCancel = false;
        /// <summary>
        /// This is the last family instance reported as added during the current prompt, or null if
        /// nothing was placed in this pass.
        /// </summary>
        private FamilyInstance InsertedInstance;

        public Tapoffs_UI(Document doc, Autodesk.Revit.UI.UIApplication uiapp)
        {
            InitializeComponent();

            this.doc = doc;
            this.uiapp = uiapp;
            uidoc = uiapp.ActiveUIDocument;

            fittingSymbols = HelperMethods.GetFittingSymbols(doc);
        }

        private void btnInsert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var matPrefix = RibbonContext.ActiveSetting.MatPrefix + "_";

            // Unlike the other dialogs, this first filter does not check the family kind; the
            // "Tap-off Unit" check is applied only when the radio button is checked.
            var symbols = fittingSymbols.Where(x => x.FamilyName.Contains("LOD300") && x.Name.Contains(matPrefix));

            FamilySymbol familySymbol = null;
            // If rdbtapoff is not checked, familySymbol stays null and the click does nothing.
            if (rdbtapoff.IsChecked.Value)
            {
                familySymbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("Tap-off Unit"));
            }

            if (familySymbol != null)
            {
                // Each pass handles one placement. Only a cancel the handler did not send, or
                // another exception, leaves the loop.
                while (true)
                {
                    InsertedInstance = null;
                    this.Close();
                    // Activation changes the document, so it needs its own transaction. It runs
                    // before the handler is attached, so it is not reported.
                    if (!familySymbol.IsActive)
                    {
                        using (Transaction tx = new Transaction(doc, "Activate symbol"))
                        {
                            tx.Start();
                            familySymbol.Activate();
                            tx.Commit();
                        }
                    }
                    try
                    {
                        // Attaching the handler here and removing it in finally limits it to
                        // exactly one prompt, whether the prompt ends normally or throws.
                        doc.Application.DocumentChanged +=
                                        new EventHandler<DocumentChangedEventArgs>(
                                              OnDocumentChanged);

                        uidoc.PromptForFamilyInstancePlacement(familySymbol);
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        // With the flag false, the user pressed Esc, so the loop stops. With it
                        // true, the Esc came from OnDocumentChanged and another prompt begins.
                        if (isAutoCancel == false)
                        {
                            break;
                        }
                    }
                    finally
                    {
                        doc.Application.DocumentChanged -=
                                     new EventHandler<DocumentChangedEventArgs>(
                                            OnDocumentChanged);
                    }

                    if (InsertedInstance != null)
                    {
                        // The parameter update happens after the handler is removed, so its own
                        // changes are not caught.
                        HelperMethods.SetFamilyInstanceParameters(InsertedInstance, true, false);
                    }
                    // Resetting here lets the next prompt's first placement trigger Esc again.
                    isAutoCancel = false;
                }
            }




        }

        private void OnDocumentChanged(
                  object sender, DocumentChangedEventArgs e)
        {
            Document doc = e.GetDocument();

            ICollection<ElementId> addedIds = e.GetAddedElementIds();

            // Elements other than family instances are skipped. Each family instance overwrites
            // the field, and only the first one in a pass sends Esc.
            foreach (ElementId eleId in addedIds)
            {
                Element elem = doc.GetElement(eleId);
                if (elem is FamilyInstance)
                {
                    InsertedInstance = (FamilyInstance)elem;
                    if (!this.isAutoCancel) RevitKeyboard.SendEscToRevit();
                    this.isAutoCancel = true;
                }
            }

        }
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void WindowHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is guarded by the pressed-state check because WPF throws if the left button
            // is up.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();

        }
    }
}
