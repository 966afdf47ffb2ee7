/*
 * Holds one busway setting, a rating and a material, and derives the numbers the placement helpers
 * use from it. Sizes come out in feet, the unit Revit stores lengths in.
 */
using Autodesk.Revit.UI;

namespace DRAVEVIO.Tools.Busway
{
    public class SettingsModel
    {
        /// <summary>
        /// Feet per millimetre, since one foot is 304.8 mm.
        /// </summary>
        public static readonly double mmtoft = 0.0032808399;

        public string RatingStr;
        public string MaterialStr;
        public string id;
        public int num;
        public PushButtonData PushButtonData;

        /// <summary>
        /// Only the text before the first space is parsed. For example, a RatingStr of "630 A"
        /// gives 630.
        /// </summary>
        public double Rating => double.Parse(RatingStr.Split(' ')[0]);
        public double Width => 135 * mmtoft;
        public double Height => DataClass.RatingHeights[Rating] * mmtoft;
        public string Title => RatingStr + "-" + MaterialStr;
        public string MatPrefix
        {
            get
            {
                if (MaterialStr == "Copper") return "Cu";
                else if (MaterialStr == "Aluminium") return "Al";
                else return null;
            }
        }

        /// <summary>
        /// Only the rating and material text are copied, so id, num and PushButtonData keep their
        /// default values in the clone.
        /// </summary>
        public SettingsModel Clone()
        {
            SettingsModel clone = new SettingsModel();
            clone.RatingStr = RatingStr;
            clone.MaterialStr = MaterialStr;
            return clone;
        }
    }
}
