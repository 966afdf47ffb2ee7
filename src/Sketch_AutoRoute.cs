/*
 * Lays busway runs of cable trays in a Revit project from a sequence of user picks.
 * CmdSketch.Execute checks that a project and an active setting exist, then hands over to
 * SketchLoop. SketchLoop starts a route on the first picked fitting or tray and adds trays toward
 * points picked on temporary guidelines. A pick on another fitting or tray passes both routes to
 * Sketch_AutoRoute.AutomateCreation, which prepares buffers, chooses waypoints from the axes of
 * the two routes' last connectors, merges a parallel end tray where possible and joins the routes.
 * Guideline model curves are deleted and redrawn after every accepted pick, and removed when the
 * user cancels.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Tools.Busway  
{

    /// <summary>
    /// Static helpers that join a main route to an end route by laying intermediate trays and a
    /// final connection; every decision is taken from the routes' LastConnector values.
    /// </summary>
    public class Sketch_AutoRoute
    {
        /// <summary>
        /// Runs buffer preparation, waypoint creation and, when connectLast is true, merging and
        /// final connection, in that order. Returns false only when waypoint creation throws;
        /// exceptions from the merge or connection steps propagate to the caller, where SketchLoop
        /// catches them.
        /// </summary>
        public static bool AutomateCreation(Document doc, Sketch_Route mainRoute, Sketch_Route endRoute, bool connectLast = true)
        {
            mainRoute.CreateStartBufferifNeeded();
            // The end buffer call runs after the start buffer call and reads the Z coordinate of
            // the main route's last connector only once that call has run.
            endRoute.CreateEndBufferifNeeded(mainRoute.LastConnector.Origin.Z);
            // Any exception while laying waypoints is reported with a message box and ends the
            // call with false, so neither merging nor connecting is attempted.
            try
            {
                CreateWithAutoRoute(doc, mainRoute, endRoute);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("No route found!");
                return false;
            }
            //Merge last bust if new created is in same direction
            if (connectLast)
            {
                MergeLastTrayIfNeeded(doc, mainRoute, endRoute);
                ConnectRoute(doc, mainRoute, endRoute);
            }
            return true;

        }

        /// <summary>
        /// Chooses waypoints from two tests: whether each last connector's Z axis is parallel to
        /// world Z, that is, whether its cross product with XYZ.BasisZ has zero length. The four
        /// combinations are checked in turn and together cover every case, so exactly one branch
        /// runs. Offsets are the start-to-end vector projected onto a connector's X, Y or Z axis,
        /// and the last leg targets the other route's connector origin. Mixed cases also branch on
        /// CT_isWHReversed and on which side of a connector the other point lies.
        /// </summary>
        private static void CreateWithAutoRoute(Document doc, Sketch_Route mainRoute, Sketch_Route endRoute)
        {


            // A leg whose offset is at or below this tolerance is skipped rather than passed to
            // CreateCableTray.
            var tolerance = doc.Application.ShortCurveTolerance;
            XYZ startRoutePoint = mainRoute.LastConnector.Origin;
            XYZ endRoutePoint = endRoute.LastConnector.Origin;
            // Vector from the main route's last connector to the end route's last connector; every
            // offset below is a dot product of it with one connector axis.
            XYZ startToEnd = endRoutePoint - startRoutePoint;

            Transform mainTransform = mainRoute.LastConnector.CoordinateSystem;
            Transform endTransform = endRoute.LastConnector.CoordinateSystem;

            if (((mainTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength()) && ((endTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength()))
            {
                //both routing in horizantal direction

                //check if in same plane
                if (mainTransform.BasisY.CrossProduct(endTransform.BasisY).IsZeroLength())
                {
                    //same plane
                    double distanceY = startToEnd.DotProduct(mainTransform.BasisY);
                    // Both connector Z axes are parallel to world Z and the Y axes are parallel,
                    // so the main route is extended along its own Y and X axes.
                    double distanceX = startToEnd.DotProduct(mainTransform.BasisX);
                    // Three legs split the Y offset in half around the X offset. Example:
                    // distanceY 10 and distanceX 6 give start + 5·BasisY, then 6 further along
                    // BasisX, then the end point, which covers the remaining 5 along BasisY and
                    // any offset along BasisZ.
                    var XYZPoint1 = startRoutePoint + (distanceY / 2) * mainTransform.BasisY;
                    var XYZPoint2 = XYZPoint1 + distanceX * mainTransform.BasisX;
                    // If half of distanceY is within tolerance, the first and last calls are both
                    // skipped and only the leg to XYZPoint2 is laid.
                    if (Math.Abs(distanceY / 2) > tolerance)
                    {
                        mainRoute.CreateCableTray(XYZPoint1);
                    }

                    if (Math.Abs(distanceX) > tolerance)
                    {
                        mainRoute.CreateCableTray(XYZPoint2);
                    }

                    if (Math.Abs(distanceY / 2) > tolerance)//last one
                    {
                        mainRoute.CreateCableTray(endRoutePoint); //main point is same
                    }

                }
                else
                {
                    // not same plane
                    double distanceY = startToEnd.DotProduct(mainTransform.BasisY);
                    // The Y axes are not parallel: one leg along the main Y axis by the full Y
                    // offset, then a leg straight to the end point, laid only when the X offset
                    // exceeds tolerance.
                    double distanceX = startToEnd.DotProduct(mainTransform.BasisX);
                    var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisY;

                    if (Math.Abs(distanceY) > tolerance)
                    {
                        mainRoute.CreateCableTray(XYZPoint1);
                    }

                    if (Math.Abs(distanceX) > tolerance)
                    {
                        mainRoute.CreateCableTray(endRoutePoint);
                    }
                }
            }
            else if ((!(mainTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength()) && (endTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength())
            {
                //main bus is not horizontal but the next is horizontal
                if (!mainRoute.CT_isWHReversed)
                {
                    //check if in same plane
                    if ((mainTransform.BasisZ.CrossProduct(endTransform.BasisY)).IsZeroLength())
                    {
                        // The main connector's Z axis is not parallel to world Z while the end
                        // connector's is. With CT_isWHReversed false and the main Z axis parallel
                        // to the end Y axis, one leg runs along the main X axis by the full X
                        // offset, then to the end point; distanceY holds the X-axis offset here.
                        double distanceY = startToEnd.DotProduct(mainTransform.BasisX);
                        double distanceZ = startToEnd.DotProduct(mainTransform.BasisZ);
                        var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisX;

                        if (Math.Abs(distanceY) > tolerance)
                        {
                            mainRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)//last one
                        {
                            mainRoute.CreateCableTray(endRoutePoint);
                        }
                    }
                    else
                    {
                        // The sign of the Z offset picks the shape: negative means the end point
                        // lies behind the main connector along its Z axis and gets three legs;
                        // otherwise one leg along Z, then to the end.
                        if (startToEnd.DotProduct(mainTransform.BasisZ) < 0)
                        {
                            //if point is below
                            double distanceY = startToEnd.DotProduct(mainTransform.BasisX);
                            double distanceZ = startToEnd.DotProduct(mainTransform.BasisZ);
                            // Half the X offset, then the full Z offset, then the end. Example: X
                            // offset 8 and Z offset −3 give start + 4·BasisX, then 3 back along
                            // BasisZ, then the end point for the other 4 along BasisX.
                            var XYZPoint1 = startRoutePoint + (distanceY / 2) * mainTransform.BasisX;
                            var XYZPoint2 = XYZPoint1 + distanceZ * mainTransform.BasisZ;

                            if (Math.Abs(distanceY / 2) > tolerance)
                            {
                                mainRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                mainRoute.CreateCableTray(XYZPoint2);
                            }

                            if (Math.Abs(distanceY / 2) > tolerance)//last one
                            {
                                mainRoute.CreateCableTray(endRoutePoint); //main point is same
                            }
                        }
                        else
                        {
                            //if above
                            double distanceY = startToEnd.DotProduct(mainTransform.BasisZ);
                            // The names are swapped here: distanceY is the offset along the main Z
                            // axis and distanceZ the offset along the main X axis; the leg runs
                            // along Z first, then to the end.
                            double distanceZ = startToEnd.DotProduct(mainTransform.BasisX);
                            var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisZ;

                            if (Math.Abs(distanceY) > tolerance)
                            {
                                mainRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                mainRoute.CreateCableTray(endRoutePoint);
                            }
                        }


                    }
                }
                else
                {
                    // With CT_isWHReversed true the outcomes of the plane test are exchanged
                    // relative to the branch above: a main Z axis parallel to the end Y axis leads
                    // to the sign split, and the other case takes the single X-leg route.
                    if (mainTransform.BasisZ.CrossProduct(endTransform.BasisY).IsZeroLength())
                    {
                        if (startToEnd.DotProduct(mainTransform.BasisZ) < 0)
                        {
                            double distanceY = startToEnd.DotProduct(mainTransform.BasisX);
                            double distanceZ = startToEnd.DotProduct(mainTransform.BasisZ);
                            var XYZPoint1 = startRoutePoint + (distanceY / 2) * mainTransform.BasisX;
                            var XYZPoint2 = XYZPoint1 + distanceZ * mainTransform.BasisZ;

                            if (Math.Abs(distanceY / 2) > tolerance)
                            {
                                mainRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                mainRoute.CreateCableTray(XYZPoint2);
                            }

                            if (Math.Abs(distanceY / 2) > tolerance)//last one
                            {
                                mainRoute.CreateCableTray(endRoutePoint); //main point is same
                            }
                        }
                        else
                        {
                            //if above
                            double distanceY = startToEnd.DotProduct(mainTransform.BasisZ);
                            double distanceZ = startToEnd.DotProduct(mainTransform.BasisX);
                            var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisZ;

                            if (Math.Abs(distanceY) > tolerance)
                            {
                                mainRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                mainRoute.CreateCableTray(endRoutePoint);
                            }
                        }
                    }
                    else
                    {

                        // Two legs: along the main X axis by the full X offset, then to the end
                        // point when the Z offset exceeds tolerance.
                        double distanceY = startToEnd.DotProduct(mainTransform.BasisX);
                        double distanceZ = startToEnd.DotProduct(mainTransform.BasisZ);
                        var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisX;

                        if (Math.Abs(distanceY) > tolerance)
                        {
                            mainRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)//last one
                        {
                            mainRoute.CreateCableTray(endRoutePoint);
                        }
                    }

                }
            }
            else if (((mainTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength()) && (!(endTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength()))
            {
                // The main connector's Z axis is parallel to world Z and the end connector's is
                // not. Trays are added to endRoute, working back from the end point: each waypoint
                // is endRoutePoint minus an offset along an end connector axis, and the last leg
                // targets startRoutePoint. The CT_isWHReversed and plane tests mirror the previous
                // case, using the end connector's axes.
                if (!endRoute.CT_isWHReversed)
                {
                    //check if in same plane
                    if ((endTransform.BasisZ.CrossProduct(mainTransform.BasisY)).IsZeroLength())
                    {
                        double distanceY = startToEnd.DotProduct(endTransform.BasisX);
                        double distanceZ = startToEnd.DotProduct(endTransform.BasisZ);
                        // One leg back along the end X axis by the full X offset, then to the
                        // start point when the Z offset exceeds tolerance.
                        var XYZPoint1 = endRoutePoint - (distanceY) * endTransform.BasisX;

                        if (Math.Abs(distanceY) > tolerance)
                        {
                            endRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)//last one
                        {
                            endRoute.CreateCableTray(startRoutePoint);
                        }
                    }
                    else
                    {
                        // A positive projection on the end Z axis means the start point lies on
                        // the negative side of the end connector along its Z axis; that case gets
                        // three legs.
                        if (startToEnd.DotProduct(endTransform.BasisZ) > 0)
                        {
                            //if point is above from endpoint
                            double distanceY = startToEnd.DotProduct(endTransform.BasisX);
                            double distanceZ = startToEnd.DotProduct(endTransform.BasisZ);
                            // Example: X offset 8 and Z offset 3 give end − 4·BasisX, then 3
                            // further back along BasisZ, then the start point for the remaining 4.
                            var XYZPoint1 = endRoutePoint - (distanceY / 2) * endTransform.BasisX;
                            var XYZPoint2 = XYZPoint1 - distanceZ * endTransform.BasisZ;

                            if (Math.Abs(distanceY / 2) > tolerance)
                            {
                                endRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                endRoute.CreateCableTray(XYZPoint2);
                            }

                            if (Math.Abs(distanceY / 2) > tolerance)//last one
                            {
                                endRoute.CreateCableTray(startRoutePoint); //main point is same
                            }
                        }
                        else
                        {
                            //if point is below from endpoint
                            double distanceY = startToEnd.DotProduct(endTransform.BasisZ);
                            // distanceY is the offset along the end Z axis here and distanceZ the
                            // offset along its X axis.
                            double distanceZ = startToEnd.DotProduct(endTransform.BasisX);
                            var XYZPoint1 = endRoutePoint - (distanceY) * endTransform.BasisZ;

                            if (Math.Abs(distanceY) > tolerance)
                            {
                                endRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                endRoute.CreateCableTray(startRoutePoint);
                            }
                        }


                    }
                }
                else
                {
                    // Reversed case: an end Z axis parallel to the main Y axis leads to the sign
                    // split; otherwise the two-leg X pattern below is used.
                    if ((endTransform.BasisZ.CrossProduct(mainTransform.BasisY)).IsZeroLength())
                    {

                        if (startToEnd.DotProduct(endTransform.BasisZ) > 0)
                        {
                            //if point is above from endpoint
                            double distanceY = startToEnd.DotProduct(endTransform.BasisX);
                            double distanceZ = startToEnd.DotProduct(endTransform.BasisZ);
                            var XYZPoint1 = endRoutePoint - (distanceY / 2) * endTransform.BasisX;
                            var XYZPoint2 = XYZPoint1 - distanceZ * endTransform.BasisZ;

                            if (Math.Abs(distanceY / 2) > tolerance)
                            {
                                endRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                endRoute.CreateCableTray(XYZPoint2);
                            }

                            if (Math.Abs(distanceY / 2) > tolerance)//last one
                            {
                                endRoute.CreateCableTray(startRoutePoint); //main point is same
                            }
                        }
                        else
                        {
                            //if point is below from endpoint
                            double distanceY = startToEnd.DotProduct(endTransform.BasisZ);
                            double distanceZ = startToEnd.DotProduct(endTransform.BasisX);
                            var XYZPoint1 = endRoutePoint - (distanceY) * endTransform.BasisZ;

                            if (Math.Abs(distanceY) > tolerance)
                            {
                                endRoute.CreateCableTray(XYZPoint1);
                            }

                            if (Math.Abs(distanceZ) > tolerance)
                            {
                                endRoute.CreateCableTray(startRoutePoint);
                            }
                        }

                    }
                    else
                    {
                        // Two legs from the end: back along the end X axis by the full X offset,
                        // then to the start point.
                        double distanceY = startToEnd.DotProduct(endTransform.BasisX);
                        double distanceZ = startToEnd.DotProduct(endTransform.BasisZ);
                        var XYZPoint1 = endRoutePoint - (distanceY) * endTransform.BasisX;

                        if (Math.Abs(distanceY) > tolerance)
                        {
                            endRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)//last one
                        {
                            endRoute.CreateCableTray(startRoutePoint);
                        }
                    }
                }
            }
            else if (((!(mainTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength())) && !(endTransform.BasisZ.CrossProduct(XYZ.BasisZ)).IsZeroLength())
            {
                // Neither connector Z axis is parallel to world Z. When both routes carry the same
                // CT_isWHReversed value, the waypoints come from the main connector's axes; when
                // the values differ, a detour is laid and the whole procedure runs again.
                if ((mainRoute.CT_isWHReversed && endRoute.CT_isWHReversed) || (!mainRoute.CT_isWHReversed && !endRoute.CT_isWHReversed))
                {
                    //if two vertical routing are in same plane, but different direction 
                    if ((mainTransform.BasisZ).IsAlmostEqualTo(-(endTransform.BasisZ)) && (startToEnd.DotProduct(mainTransform.BasisZ) < 0))
                    {
                        // Opposite Z axes with the end point behind the main connector: half the X
                        // offset, the full Z offset, then the end point.
                        double distanceY = startToEnd.DotProduct(mainTransform.BasisX);
                        double distanceZ = startToEnd.DotProduct(mainTransform.BasisZ);
                        var XYZPoint1 = startRoutePoint + (distanceY / 2) * mainTransform.BasisX;
                        var XYZPoint2 = XYZPoint1 + distanceZ * mainTransform.BasisZ;

                        if (Math.Abs(distanceY / 2) > tolerance)
                        {
                            mainRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)
                        {
                            mainRoute.CreateCableTray(XYZPoint2);
                        }

                        if (Math.Abs(distanceY / 2) > tolerance)//last one
                        {
                            mainRoute.CreateCableTray(endRoutePoint); //main point is same
                        }
                    }
                    else if ((mainTransform.BasisZ).IsAlmostEqualTo((endTransform.BasisZ)) && (startToEnd.DotProduct(mainTransform.BasisZ) > 0))
                    {
                        //vertical and in same direction
                        double distanceY = startToEnd.DotProduct(mainTransform.BasisZ);
                        // Equal Z axes with the end point ahead along them: one leg along the main
                        // Z axis, then to the end point; distanceY and distanceZ hold the Z and X
                        // offsets.
                        double distanceZ = startToEnd.DotProduct(mainTransform.BasisX);
                        var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisZ;

                        if (Math.Abs(distanceY) > tolerance)
                        {
                            mainRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)
                        {
                            mainRoute.CreateCableTray(endRoutePoint);
                        }
                    }
                    else
                    {
                        // Any other combination of directions: one leg along the main X axis, then
                        // to the end point.
                        double distanceY = startToEnd.DotProduct(mainTransform.BasisX);
                        double distanceZ = startToEnd.DotProduct(mainTransform.BasisZ);
                        var XYZPoint1 = startRoutePoint + (distanceY) * mainTransform.BasisX;

                        if (Math.Abs(distanceY) > tolerance)
                        {
                            mainRoute.CreateCableTray(XYZPoint1);
                        }

                        if (Math.Abs(distanceZ) > tolerance)//last one
                        {
                            mainRoute.CreateCableTray(endRoutePoint);
                        }
                    }
                }
                else
                {
                    // The flags differ, so one tray is laid to a point CmdSketch.bufferLength
                    // above the start along world Z. AutomateCreation then runs again with
                    // connectLast false, repeating buffer preparation and the case analysis from
                    // the routes' connectors as they stand afterwards, while merging and
                    // connecting stay with the outer call.
                    XYZ WayPoint = startRoutePoint + CmdSketch.bufferLength * XYZ.BasisZ;
                    mainRoute.CreateCableTray(WayPoint);
                    AutomateCreation(doc, mainRoute, endRoute, false);
                }
            }

        }

        /// <summary>
        /// When the two last connectors' Z axes are parallel and both belong to cable trays,
        /// removes the end route's last tray and moves endRoute.LastConnector to the neighbouring
        /// connector at that tray's far end. Afterwards, if the two last connector origins are
        /// further apart than the short curve tolerance, the main route is extended to the end
        /// connector's origin.
        /// </summary>
        private static void MergeLastTrayIfNeeded(Document doc, Sketch_Route mainRoute, Sketch_Route endRoute)
        {
            using (Transaction t = new Transaction(doc, "ExtendLast"))
            {
                t.Start();
                var transformMainZ = mainRoute.LastConnector.CoordinateSystem.BasisZ;
                var transformEndZ = endRoute.LastConnector.CoordinateSystem.BasisZ;
                Element mainElement = mainRoute.LastConnector.Owner;
                Element endElement = endRoute.LastConnector.Owner;

                if ((transformMainZ.CrossProduct(transformEndZ)).IsZeroLength())
                {
                    //if both in same direction
                    if ((mainElement is CableTray) && (endElement is CableTray))
                    {
                        //if both are tray
                        CableTray item = (CableTray)endElement;

                        // The far connector is the first connector on the tray whose Id differs
                        // from the route's last connector; on a tray with two ends that is the
                        // opposite end.
                        var otherconnector = item.ConnectorManager.Connectors.Cast<Connector>().
                            FirstOrDefault(x => (!(x.Id == endRoute.LastConnector.Id)));

                        // Among the connectors attached at that far end, the first one owned by a
                        // different element is where the route will continue.
                        var referenceOtherCon = otherconnector.AllRefs.Cast<Connector>()
                                           .FirstOrDefault(x => (!(x.Owner.Id == otherconnector.Owner.Id)));
                        // Returning here leaves the using block without Commit, so the transaction
                        // is rolled back on disposal and the distance check after the block does
                        // not run.
                        if (referenceOtherCon == null) return; // the far end is free: nothing beyond to merge into

                        // Reassigned before the deletion, so the route holds a connector on an
                        // element that survives it.
                        endRoute.LastConnector = referenceOtherCon;

                        // The link is removed before the tray is deleted; Regenerate then updates
                        // the model inside the same transaction, before the connector origins are
                        // compared after commit.
                        referenceOtherCon.DisconnectFrom(otherconnector);
                        doc.Delete(item.Id);
                        doc.Regenerate();
                    }
                }
                t.Commit();
            }
            // Runs outside the transaction; when the origins already coincide within tolerance, no
            // tray is added.
            if (mainRoute.LastConnector.Origin.DistanceTo(endRoute.LastConnector.Origin) > doc.Application.ShortCurveTolerance)
                mainRoute.CreateCableTray(endRoute.LastConnector.Origin); //recreate/connect last one for connection
        }

        /// <summary>
        /// Joins the two last connectors inside one transaction: with an elbow fitting when their Z
        /// axes are not parallel, otherwise with a direct ConnectTo.
        /// </summary>
        private static void ConnectRoute(Document doc, Sketch_Route mainRoute, Sketch_Route endRoute)
        {
            using (Transaction t = new Transaction(doc, "connectRoute"))
            {
                t.Start();
                var transformMainZ = mainRoute.LastConnector.CoordinateSystem.BasisZ;
                var transformEndZ = endRoute.LastConnector.CoordinateSystem.BasisZ;

                //create elbow fitting if the routing are not in same direction
                if (!(transformMainZ.CrossProduct(transformEndZ)).IsZeroLength())
                {

                    // The elbow is adjusted in a fixed order: its rated current parameter is set,
                    // the model is regenerated, then ChangeElbowParameters runs with false.
                    FamilyInstance elbow = doc.Create.NewElbowFitting(mainRoute.LastConnector, endRoute.LastConnector);
                    HelperMethods.ChangeRatedCurrentParam(elbow);
                    doc.Regenerate();
                    HelperMethods.ChangeElbowParameters(elbow, false);
                }
                else
                {
                    // Parallel or opposite Z axes are connected directly, without a fitting.
                    mainRoute.LastConnector.ConnectTo(endRoute.LastConnector);
                }

                t.Commit();
            }
        }
    }
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, which is why every
    /// model change here is wrapped in its own named Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdSketch : IExternalCommand
    {

        /// <summary>
        /// Height of the detour waypoint used when two routes disagree on CT_isWHReversed, in
        /// Revit's internal length unit (feet).
        /// </summary>
        public static readonly double bufferLength = 4;
        /// <summary>
        /// Assigned on each SketchLoop run and kept in a public static field, so it persists
        /// between command runs; it is null when no type matches.
        /// </summary>
        public static Autodesk.Revit.DB.Electrical.CableTrayType CableTrayType;
        /// <summary>
        /// Rejects family documents and a missing active setting with Cancelled, runs the pick
        /// loop, and turns any exception escaping it into Failed, with the message shown.
        /// </summary>
        public Result Execute(ExternalCommandData commandData,
            ref string msg, ElementSet set)
        {

            try
            {
                // Main and active document
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = commandData.Application.ActiveUIDocument.Document;
                if (doc.IsFamilyDocument)
                {
                    TaskDialog.Show("Error", "Please open a Revit project model!");
                    return Result.Cancelled;
                }
                // Setting
                SettingsModel activeSetting = RibbonContext.ActiveSetting;
                if (activeSetting == null)
                {
                    System.Windows.Forms.MessageBox.Show("Please select a proper setting!");
                    return Result.Cancelled;
                }

                // Loop
                SketchLoop(doc, uidoc, activeSetting);

                return Result.Succeeded;

            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }
        }

        public static void SketchLoop(Document doc, UIDocument uidoc, SettingsModel activeSetting)
        {
            string mode = "Manual";
            // Takes the first type from the "Channel Cable Tray" list whose name contains both the
            // setting's MatPrefix followed by an underscore and "Busway".
            CableTrayType = HelperMethods.GetCableTrays(doc, "Channel Cable Tray").
                FirstOrDefault(x => x.Name.Contains(activeSetting.MatPrefix + "_") && x.Name.Contains("Busway"));

            // Loop state: route is the main route, guidelines are the model curves currently
            // drawn, elementIds are their Ids for recognising a pick on a guideline, and
            // endElement is the element picked to finish.
            Element endElement = null;
            Sketch_Route route = new Sketch_Route(doc);
            List<ModelCurve> guidelines = null;
            List<ElementId> elementIds = new List<ElementId>();

            // Repeats until the user cancels, an end element is picked, or the end route cannot be
            // initialised.
            while (true)
            {
                Reference refSelection = null;

                try
                {
                    // PickObject throws OperationCanceledException when the user cancels the pick,
                    // which is handled below.
                    refSelection = uidoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Face, "Pick an element");
                    Element ele = uidoc.Document.GetElement(refSelection);

                    // The order of the tests defines the modes. An uninitialised route takes the
                    // first fitting or tray as its start, a pick on a current guideline means
                    // Manual, and a fitting or tray after that means Auto. Anything else is
                    // ignored, and the loop asks again without touching the guidelines.
                    if (!route.isInitialized && ((ele is FamilyInstance) || (ele is CableTray)))
                    {
                        route.InitializeStartElement(ele);
                        mode = "Start";

                    }
                    else if (elementIds.Contains(refSelection.ElementId))
                    {
                        mode = "Manual";
                    }
                    else if (route.isInitialized && ((ele is FamilyInstance) || (ele is CableTray)))
                    {
                        endElement = ele;
                        mode = "Auto";
                    }
                    else
                    {
                        continue;
                    }
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Cancelling removes the current guidelines and ends the loop; trays already
                    // laid are left in place.
                    if (guidelines != null)
                        HelperMethods.DeleteElementsMethod(doc, guidelines.Select(l => l.Id).ToList());
                    return;
                }
                // Old guidelines are deleted before acting on every accepted pick, and new ones
                // are drawn at the end of the iteration.
                if (guidelines != null)
                    HelperMethods.DeleteElementsMethod(doc, guidelines.Select(l => l.Id).ToList());
                // GlobalPoint is where the picked face was hit; only Manual mode uses it.
                var pickedPoint = refSelection.GlobalPoint;

                // Start mode lays no tray; the iteration only redraws guidelines from
                // route.LastConnector.
                if (mode == "Start")
                {
                }
                else if (mode == "Manual")
                {
                    // Manual mode extends the main route to the point picked on a guideline.
                    route.CreateCableTray(pickedPoint);

                }
                else if (mode == "Auto")
                {
                    // The end element gets its own route; if InitializeStartElement returns false,
                    // the loop ends without laying anything.
                    Sketch_Route endRoute = new Sketch_Route(doc);
                    bool isEndRouteInitialized = endRoute.InitializeStartElement(endElement);
                    if (!isEndRouteInitialized)
                    {
                        return;
                    }
                    try
                    {
                        // AutomateCreation reports its own waypoint failure; this catch covers
                        // exceptions from merging or connecting. Either way, the loop ends after
                        // one Auto attempt.
                        Sketch_AutoRoute.AutomateCreation(doc, route, endRoute, true);
                    }
                    catch (Exception)
                    {
                        TaskDialog.Show("Error", "Unable to create the route!");
                    }
                    return;
                }
                //Create guideline
                guidelines = CreateGuidelines(doc, route.LastConnector);
                // Kept so that the next pick can be compared against the guidelines just drawn.
                elementIds = guidelines.Select(x => x.Id).ToList();
            }
        }

        /// <summary>
        /// Draws temporary model lines through the last connector: three world-axis lines when its
        /// owner is a cable tray, otherwise one line along the connector's Z axis. Each half-line
        /// is 1000 internal units long.
        /// </summary>
        public static List<ModelCurve> CreateGuidelines(Document doc, Connector LastConnector)
        {
            XYZ point = LastConnector.Origin;
            List<ModelCurve> modelCurves = null;

            List<Line> lines = new List<Line>();

            // Each flag scales one half-line: 1 keeps it and 0 collapses it onto the connector
            // origin.
            int posX = 1, posY = 1, posZ = 1, negX = 1, negY = 1, negZ = 1;

            if (LastConnector.Owner is CableTray)
            {
                var BasisZ = LastConnector.CoordinateSystem.BasisZ;
                // Only an exactly axis-aligned connector Z drops a half, namely the half pointing
                // opposite that Z axis. Example: Z = (1,0,0) sets negX to 0, so the X line runs
                // from the origin to origin + (1000,0,0), while the Y and Z lines span 2000
                // centred on the origin. Any other direction keeps all six halves.
                if ((BasisZ - XYZ.BasisX).IsZeroLength()) negX = 0;
                else if ((BasisZ - XYZ.BasisY).IsZeroLength()) negY = 0;
                else if ((BasisZ - XYZ.BasisZ).IsZeroLength()) negZ = 0;

                else if ((BasisZ + XYZ.BasisX).IsZeroLength()) posX = 0;
                else if ((BasisZ + XYZ.BasisY).IsZeroLength()) posY = 0;
                else if ((BasisZ + XYZ.BasisZ).IsZeroLength()) posZ = 0;

                var xPointNeg = point - negX * XYZ.BasisX * 1000;
                var xPointPos = point + posX * XYZ.BasisX * 1000;
                var xLine = Line.CreateBound(xPointNeg, xPointPos);
                lines.Add(xLine);


                var yPointNeg = point - negY * XYZ.BasisY * 1000;
                var yPointPos = point + posY * XYZ.BasisY * 1000;
                var yLine = Line.CreateBound(yPointNeg, yPointPos);
                lines.Add(yLine);

                var zPointNeg = point - negZ * XYZ.BasisZ * 1000;
                var zPointPos = point + posZ * XYZ.BasisZ * 1000;
                var zLine = Line.CreateBound(zPointNeg, zPointPos);
                lines.Add(zLine);
            }
            else
            {
                // Non-tray owner: a single line from the connector origin, 1000 units along its Z
                // axis.
                var BasisZ = XYZ.BasisZ;
                if (LastConnector != null)
                {
                    BasisZ = LastConnector.CoordinateSystem.BasisZ;
                }

                XYZ point1 = LastConnector.Origin;
                XYZ point2 = LastConnector.Origin + (BasisZ * 1000);
                Line line = Line.CreateBound(point1, point2);
                lines.Add(line);
            }

            // The lines are created and committed in their own transaction, so they are in the
            // model before the next pick.
            using (Transaction t = new Transaction(doc, "guideLines"))
            {
                t.Start();

                modelCurves = HelperMethods.createModelLine(doc, lines);
                t.Commit();
            }
            // modelCurves is whatever createModelLine returns, and SketchLoop keeps it for later
            // deletion.
            return modelCurves;
        }
    }
}
