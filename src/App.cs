/*
 * Add-in entry point: on startup it builds the ribbon through UIRibbon.Build and reports success,
 * and shutdown has nothing to release, so it also returns Succeeded.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Events;

namespace DRAVEVIO.Tools.Busway
{
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {

            UIRibbon.Build(application);



            return Result.Succeeded;

        }
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
