/*
 * Command that only shows a Run Settings dialog with a test message and returns Succeeded, without
 * touching the document.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using Autodesk.Revit.DB.Structure;

namespace DRAVEVIO.Tools.Busway
{
    [Transaction(TransactionMode.Manual)]
    public class CmdSetLOD300 : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
        {

            TaskDialog.Show("Run Settings", "Test!");
            return Result.Succeeded;
        }

    }
}
