/*
 * A command that does nothing and reports success, plus an availability check that enables any
 * command using it whatever the selection or document state.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;

namespace DRAVEVIO.Tools.Busway
{
    [Transaction(TransactionMode.Manual)]
    public class DummyCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
        {
            return Result.Succeeded;
        }
    }

    public class AlwaysAvailable : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication uiApp, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
