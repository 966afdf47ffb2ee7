/*
 * Lets the user choose a flanged end unit, either plain or with a flatwise or edgewise elbow, then
 * closes the dialog and places that family type on a face the user picks. The constructor loads
 * the fitting symbols once. The insert handler narrows them by family name and by the active
 * setting's material prefix, then uses the first match. Cancelling the face pick ends the command
 * without placing anything.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DRAVEVIO.Tools.Busway
{
    /// <summary>
    /// Interaction logic for FeedUnits_UI.xaml
    /// </summary>
    public partial class FeedUnits_UI
    {
        /// <summary>
        /// This list is filled once in the constructor, so a symbol loaded into the document later
        /// is not offered until a new window is built.
        /// </summary>
        private List<FamilySymbol> fittingSymbols;
        private Document doc;
        private Autodesk.Revit.UI.UIDocument uidoc;

        public FeedUnits_UI(Document doc, Autodesk.Revit.UI.UIDocument uidoc)
        {
            InitializeComponent();

            this.doc = doc;
            this.uidoc = uidoc;

            fittingSymbols = HelperMethods.GetFittingSymbols(doc);
        }

        private void btnInsert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The underscore is appended so that a prefix "X" matches only type names containing
            // "X_". Contains is used, so the prefix can appear anywhere in the name.
            var matPrefix = RibbonContext.ActiveSetting.MatPrefix + "_";

            var symbols = fittingSymbols.Where(x => x.FamilyName.Contains("Flanged End") && x.FamilyName.Contains("LOD300") && x.Name.Contains(matPrefix));


            FamilySymbol familySymbol = null;
            // The radio buttons are tested in order and the first checked one wins. If none
            // matches, or no symbol fits its filter, familySymbol stays null and the click does
            // nothing.
            if (rdbFlanged.IsChecked.Value)
            {
                // The plain flanged option excludes every family whose name has "with Elbow", so
                // elbow variants are never chosen here.
                familySymbol = symbols.FirstOrDefault(x => !x.FamilyName.Contains("with Elbow") && x.Name.Contains(matPrefix));
            }
            else if (rdbFlatwise.IsChecked.Value)
            {
                familySymbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("with Elbow - Flatwise"));
            }
            else if (rdbEdgewise.IsChecked.Value)
            {
                familySymbol = symbols.FirstOrDefault(x => x.FamilyName.Contains("with Elbow - Edgewise"));
            }

            if (familySymbol != null)
            {
                // The dialog is closed before the pick, and the handler keeps working from its
                // captured fields afterwards.
                this.Close();

                {
                    try
                    {

                        // If the user presses Esc, PickObject throws OperationCanceledException,
                        // which the empty catch below absorbs.
                        var reference = uidoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Face, "Select a face");
                        var element = doc.GetElement(reference);
                        var geometry = element.GetGeometryObjectFromReference(reference);
                        var elementCenter = HelperMethods.GetElementCenter(element);
                        // The instance is placed at reference.GlobalPoint, the point on the face
                        // where the user clicked, hosted on the picked face reference.
                        HelperMethods.PlaceFamilyInstanceOnRef(doc, reference, familySymbol, reference.GlobalPoint);

                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {

                    }
                }



            }
        }

        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void WindowHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is pressed, because WPF throws if it
            // is called otherwise.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();

        }
    }
}
