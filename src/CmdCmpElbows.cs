/*
 * Command that shows the elbow placement dialog modally. A null RibbonContext.ActiveSetting
 * cancels the command before the dialog is built, and any exception becomes an error dialog and a
 * Failed result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DRAVEVIO.Tools.Busway
{
    [Transaction(TransactionMode.Manual)]
    class cmdCmpElbows : IExternalCommand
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
                Elbows_UI formElbows = new Elbows_UI(doc, uiapp);
                formElbows.ShowDialog();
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
