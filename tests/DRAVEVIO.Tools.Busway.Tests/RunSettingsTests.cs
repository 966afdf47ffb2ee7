/*
 * Checks that starting a new run setting after selecting a saved one leaves the saved setting's
 * title unchanged and gives the current setting a placeholder title. Before the commands run,
 * reflection fills the ribbon's private static controls with combo boxes on a test panel and calls
 * its two private fill methods.
 */
using System.Reflection;
using Autodesk.Revit.UI;
using Xunit;

namespace DRAVEVIO.Tools.Busway.Tests
{
    public class RunSettingsTests
    {
        [Fact]
        public void NewSetting_LeavesTheSelectedSavedSettingAsItWas()
        {
            // What UIRibbon.Build leaves in the run settings' boxes and buttons; Build itself names WPF types.
            UIControlledApplication app = new UIControlledApplication();
            app.CreateRibbonTab("BIMagic Designer");
            RibbonPanel panel = app.CreateRibbonPanel("BIMagic Designer", "New run settings");
            foreach (string field in new[] { "RI_Set_Ok", "RI_Set_Cancel", "RI_cmb_Rating", "RI_cmb_Material", "RI_cmb_2", "RI_cmb_3", "RI_cmb_4", "RI_MoreSetting" })
            {
                // Each named private static field of UIRibbon gets a combo box named after it, so
                // a misspelled name makes GetField return null and the SetValue call throws.
                typeof(UIRibbon).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, panel.AddItem(new ComboBoxData(field)));
            }
            typeof(UIRibbon).GetMethod("FillCombobox_Rating", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(UIRibbon).GetMethod("FillCombobox_Material", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            SettingsModel saved = new SettingsModel { RatingStr = "1000 A", MaterialStr = "Copper", num = 0 };
            RibbonContext.SavedSettings.Add(saved);
            string message = null;

            new UIRibbon.Cmd_setting_0().Execute(null, ref message, null);
            new UIRibbon.Cmd_NewSetting().Execute(null, ref message, null);

            // The saved setting keeps its "rating-material" title, while the new current setting
            // shows "?" in place of both parts.
            Assert.Equal("1000 A-Copper", saved.Title);
            Assert.Equal("Rating?-Material?", RibbonContext.CurrentSetting.Title);
            // The saved setting is removed from the shared static list so it does not carry into
            // later tests.
            RibbonContext.SavedSettings.Remove(saved);
        }
    }
}
