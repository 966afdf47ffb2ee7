/*
 * Holds two static lookup tables built on the same twelve ratings, from 400 to 6300. The first
 * maps each rating to a height. The second holds ElbowProp records for each rating under the
 * orientation strings "Flatwise" and "Edgewise".
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace DRAVEVIO.Tools.Busway
{
    public static class DataClass
    {

        /// <summary>
        /// Keys are doubles, so a lookup must use one of these exact values. The indexer throws
        /// KeyNotFoundException for an unlisted rating such as 700, while TryGetValue returns
        /// false. Ratings 400 and 630 share 104.
        /// </summary>
        public static Dictionary<double, double> RatingHeights = new Dictionary<double, double>
        {
            { 400, 104.0 },
            { 630, 104.0 },
            { 800, 114.0 },
            { 1000, 129.0 },
            { 1250, 149.0 },
            { 1600, 184.0 },
            { 2000, 224.0 },
            { 2500, 274.0 },
            { 3200, 354.0 },
            { 4000, 434.0 },
            { 5000, 534.0 },
            { 6300, 764.0 }
        };
        /// <summary>
        /// There are twenty-four entries, twelve per orientation. The last argument equals the
        /// RatingHeights value for the same rating; for example, 2500 gives 274 in both tables.
        /// Edgewise rows keep 308 and 400 for every rating, while Flatwise values grow with the
        /// rating.
        /// </summary>
        public static List<ElbowProp> ElbowProps = new List<ElbowProp>
        {
    // Flatwise
    new ElbowProp("Flatwise", 400,  293, 400, 104),
    new ElbowProp("Flatwise", 630,  293, 400, 104),
    new ElbowProp("Flatwise", 800,  298, 400, 114),
    new ElbowProp("Flatwise", 1000, 306, 400, 129),
    new ElbowProp("Flatwise", 1250, 316, 400, 149),
    new ElbowProp("Flatwise", 1600, 333, 500, 184),
    new ElbowProp("Flatwise", 2000, 353, 500, 224),
    new ElbowProp("Flatwise", 2500, 378, 600, 274),
    new ElbowProp("Flatwise", 3200, 418, 600, 354),
    new ElbowProp("Flatwise", 4000, 458, 700, 434),
    new ElbowProp("Flatwise", 5000, 508, 800, 534),
    new ElbowProp("Flatwise", 6300, 583, 900, 764),
    // Edgewise
    new ElbowProp("Edgewise", 400,  308, 400, 104),
    new ElbowProp("Edgewise", 630,  308, 400, 104),
    new ElbowProp("Edgewise", 800,  308, 400, 114),
    new ElbowProp("Edgewise", 1000, 308, 400, 129),
    new ElbowProp("Edgewise", 1250, 308, 400, 149),
    new ElbowProp("Edgewise", 1600, 308, 400, 184),
    new ElbowProp("Edgewise", 2000, 308, 400, 224),
    new ElbowProp("Edgewise", 2500, 308, 400, 274),
    new ElbowProp("Edgewise", 3200, 308, 400, 354),
    new ElbowProp("Edgewise", 4000, 308, 400, 434),
    new ElbowProp("Edgewise", 5000, 308, 400, 534),
    new ElbowProp("Edgewise", 6300, 308, 400, 764),
        };
    }
}
