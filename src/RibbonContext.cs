/*
 * Static state that commands share: the active run setting, two more setting slots, an edit flag
 * and the saved settings.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Tools.Busway
{
    public static class RibbonContext
    {
        public static SettingsModel ActiveSetting;
        public static SettingsModel CurrentSetting;
        public static SettingsModel PreSetting;
        public static bool isEditMode;
        public static List<SettingsModel> SavedSettings = new List<SettingsModel>();
    }
}
