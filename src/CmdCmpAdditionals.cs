/*
 * Command that opens the offsets and tees dialog as a modal window for the active document. It
 * returns Cancelled without showing anything when RibbonContext.ActiveSetting is null, and any
 * exception is shown in an error dialog and reported as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DRAVEVIO.Tools.Busway
{
    /// <summary>
    /// Manual mode lets the dialog open its own transactions for activating types.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    class cmdCmpAdditionals : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            try
            {
                UIApplication uiapp = commandData.Application;
                Document doc = commandData.Application.ActiveUIDocument.Document;
                if (RibbonContext.ActiveSetting == null)
                {
                    return Result.Cancelled;
                }
                Additionals_UI formAdditionals = new Additionals_UI(doc, uiapp);
                formAdditionals.ShowDialog();
                return Result.Succeeded;
            }
            catch (System.Exception ex)
            {
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }
        }
    }
}
