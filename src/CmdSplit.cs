/*
 * Split and Un-split share RunOnPickedNetwork. It needs an active run setting, asks for one pick
 * and turns the picked element into an id list with HelperMethods.GetConnectedNetwork. It then
 * passes that list to the command's work inside a single named transaction. A cancelled pick ends
 * as Cancelled. Any other exception is shown in a dialog and ends as Failed; the transaction is
 * then disposed without a commit, so Revit rolls back what the work changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DRAVEVIO.Tools.Busway.Split;

namespace DRAVEVIO.Tools.Busway
{
    [Transaction(TransactionMode.Manual)]
    public class CmdSplit : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            return RunOnPickedNetwork(commandData, "Split", (doc, ids) => new Split_Methods(doc, ids).split());
        }

        /// <summary>
        /// the user picks one element of a busway run; the work runs on the whole run in one transaction
        /// </summary>
        public static Result RunOnPickedNetwork(ExternalCommandData commandData, string transactionName, Action<Document, List<ElementId>> work)
        {
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;
                // Without an active setting the command stops before the pick, and nothing is
                // asked or changed.
                if (RibbonContext.ActiveSetting == null)
                {
                    return Result.Cancelled;
                }
                Reference reference = uidoc.Selection.PickObject(ObjectType.Element, "Pick a busway element");
                // ToList fixes the id list before the transaction, so the work gets the network as
                // it stood at the pick.
                List<ElementId> ids = HelperMethods.GetConnectedNetwork(doc.GetElement(reference)).ToList();
                using (Transaction transaction = new Transaction(doc, transactionName))
                {
                    transaction.Start();
                    work(doc, ids);
                    transaction.Commit();
                }
                return Result.Succeeded;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            catch (System.Exception ex)
            {
                // This also catches failures thrown inside work: Commit is skipped and the using
                // block has already rolled the transaction back.
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class CmdUnsplit : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // The routine is the same as Split's; only the transaction name and the work differ.
            return CmdSplit.RunOnPickedNetwork(commandData, "Unsplit", (doc, ids) => new Unsplit_Methods(doc, ids).UnSplit());
        }
    }
}
