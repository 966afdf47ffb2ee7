/*
 * Builds a Revit ribbon tab of busway tools once per session and runs a small "run settings"
 * workflow through static ribbon-item fields and the shared state in RibbonContext. Build creates
 * or reuses seven panels, fills each one, and then disables every functional item until a setting
 * is saved or picked. New and Edit unlock the combo boxes and show Ok/Cancel. Save validates the
 * choices, gives a new setting a free slot 0–9, and adds a pulldown button bound to that slot's
 * command. Cancel restores the previous state, and Delete removes the active setting. Build must
 * run before any command, because every command uses the fields it assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DRAVEVIO.Tools.Busway
{
    /// <summary>
    /// Static holder for ribbon items that the nested command classes reach directly, so the items
    /// stay alive between command runs.
    /// </summary>
    public static class UIRibbon
    {
        /// <summary>
        /// Guards Build against a second run, which would add duplicate items to panels that
        /// already exist.
        /// </summary>
        private static bool _built;
        /// <summary>
        /// Kept so that commands running later can call EnsurePanel and find the Busways panel
        /// again.
        /// </summary>
        private static UIControlledApplication App;

        /// <summary>
        /// Edit and Remove live inside the Run Settings pulldown. They start disabled and are
        /// enabled by Cmd_SaveSetting once a setting exists.
        /// </summary>
        private static RibbonItem RI_Set_Edit;
        private static RibbonItem RI_Set_Remove;
        /// <summary>
        /// Ok and Cancel stay hidden and disabled, except while a setting is being created or
        /// edited.
        /// </summary>
        private static RibbonItem RI_Set_Ok;
        private static RibbonItem RI_Set_Cancel;
        /// <summary>
        /// Rating and Material are the only combos that are filled with items and whose selections
        /// are written into a setting.
        /// </summary>
        private static ComboBox RI_cmb_Rating;
        private static ComboBox RI_cmb_Material;
        /// <summary>
        /// These three combos are only switched between enabled and disabled by the commands; no
        /// items are added to them here.
        /// </summary>
        private static ComboBox RI_cmb_2;
        private static ComboBox RI_cmb_3;
        private static ComboBox RI_cmb_4;
        private static RibbonItem RI_MoreSetting;
        /// <summary>
        /// Pulldown that holds New, Edit and Delete at indices 0–2, followed by one button per
        /// saved setting.
        /// </summary>
        private static PulldownButton RI_SettingList;

        public static void Build(UIControlledApplication app)
        {
            if (_built) return;

            App = app;
            // Any exception is swallowed, so the build continues on a tab with this name that
            // already exists.
            try { app.CreateRibbonTab(RibbonIds.Tab); } catch { }

            // All panels are ensured first and filled afterwards; each EnsurePanel call also
            // recolours its panel.
            var countryPanel = EnsurePanel(app, RibbonIds.Panel_Country);
            var buswaysPanel = EnsurePanel(app, RibbonIds.Panel_Busways);
            var runSettingsPanel = EnsurePanel(app, RibbonIds.Panel_RunSettings);
            var lod100Panel = EnsurePanel(app, RibbonIds.Panel_LOD100);
            var lod300Panel = EnsurePanel(app, RibbonIds.Panel_LOD300);
            var componentsPanel = EnsurePanel(app, RibbonIds.Panel_Components);
            var optionsPanel = EnsurePanel(app, RibbonIds.Panel_Options);

            BuildCountryPanel(countryPanel);
            BuildBuswaysPanel(buswaysPanel);
            BuildRunSettingsPanel(runSettingsPanel);
            BuildLOD100Panel(lod100Panel);
            BuildLOD300Panel(lod300Panel);
            BuildComponentsPanel(componentsPanel);
            BuildOptionsPanel(optionsPanel);

            // The LOD100, LOD300 and Components builders fill this list. Its items stay disabled
            // until Cmd_SaveSetting or SetDefaultBySetting enables them.
            foreach (RibbonItem ritem in RI_FunctionalRibbonItems)
            {
                ritem.Enabled = false;
            }
            _built = true;
        }
        /// <summary>
        /// Looks up a panel by name on the tab and creates it only if none exists. Cmd_SaveSetting
        /// and Cmd_DeleteSetting call this again to get the Busways panel, and every call reapplies
        /// the red background.
        /// </summary>
        private static RibbonPanel EnsurePanel(UIControlledApplication app, string panelName)
        {
            var existed = app.GetRibbonPanels(RibbonIds.Tab)
                .FirstOrDefault(p => p.Name == panelName);
            var panel = existed ?? app.CreateRibbonPanel(RibbonIds.Tab, panelName);

            UIRibbonTweaks.ColorPanelBackground(RibbonIds.Tab, panelName, Colors.Red);

            return panel;
        }

        #region DRAVEVIO Panel Buttons
        /// <summary>
        /// Adds three stacked, disabled DummyCommand buttons and then hands the panel to
        /// UIRibbonTweaks.InjectBanner by tab and panel name.
        /// </summary>
        private static void BuildCountryPanel(RibbonPanel panel)
        {
            var bt1 = CreateButton<DummyCommand>("btnDummy1", ".\u200B\u200B\u200B\u200B", null, null);
            var bt2 = CreateButton<DummyCommand>("btnDummy2", ".", null, null);
            var bt3 = CreateButton<DummyCommand>("btnDummy3", "_________________", null, null);

            var stacked = panel.AddStackedItems(bt1, bt2, bt3);
            stacked[0].Enabled = false;
            stacked[1].Enabled = false;
            stacked[2].Enabled = false;

            UIRibbonTweaks.InjectBanner(RibbonIds.Tab, panel.Name);
        }
        #endregion

        #region Busways Panel Buttons
        private static void BuildBuswaysPanel(RibbonPanel panel)
        {
            var img_runsettings = ImageUtil.GetImageSource(Properties.Resources.RunSettings);
            var pulldown = new PulldownButtonData("sbRunSettings", "Run Settings") { ToolTip = "Run Settings", Image = img_runsettings, LargeImage = img_runsettings };
            // RI_SettingList must be assigned before the AddSettingListButton calls, because they
            // add their buttons to it.
            RI_SettingList = panel.AddItem(pulldown) as PulldownButton;

            var list = new SettingList_RI();
            list.pushdowns = new List<PushButton>();
            AddSettingListButton<Cmd_NewSetting>("sb1new", "New Run settings", "Add new run settings", Properties.Resources.add, ref list);
            AddSettingListButton<Cmd_EditSetting>("sb1edit", "Edit", "Edit current run settings", Properties.Resources.edit1, ref list);
            AddSettingListButton<Cmd_DeleteSetting>("sb1delete", "Delete", "Delete current run settings", Properties.Resources.delete, ref list);

            RI_Set_Edit = list.pushdowns[1];
            RI_Set_Remove = list.pushdowns[2];
            RI_Set_Edit.Enabled = false;
            RI_Set_Remove.Enabled = false;
            // The separator follows the three fixed buttons, so buttons that Cmd_SaveSetting adds
            // later for saved settings appear below it.
            RI_SettingList.AddSeparator();
        }
        #endregion

        #region Run Settings Panel Buttons
        /// <summary>
        /// The first stack is Rating, Material and one unnamed combo; the second is two more combos
        /// plus More Settings. All start disabled until New or Edit runs.
        /// </summary>
        private static void BuildRunSettingsPanel(RibbonPanel panel)
        {
            var cmb1 = new ComboBoxData("cmb0") { ToolTip = "" };
            var cmb2 = new ComboBoxData("cmb1") { ToolTip = "" };
            var cmb3 = new ComboBoxData("cmb2") { ToolTip = "" };
            var stacked1 = panel.AddStackedItems(cmb1, cmb2, cmb3);
            RI_cmb_Rating = (ComboBox)stacked1[0];
            RI_cmb_Rating.Enabled = false;
            RI_cmb_Material = (ComboBox)stacked1[1];
            RI_cmb_Material.Enabled = false;
            RI_cmb_2 = (ComboBox)stacked1[2];
            RI_cmb_2.Enabled = false;

            // Filling happens only after the fields are assigned, because both fill methods do
            // nothing when their combo field is null.
            FillCombobox_Rating();
            FillCombobox_Material();

            var cmb4 = new ComboBoxData("cmb3") { ToolTip = "" };
            var cmb5 = new ComboBoxData("cmb4") { ToolTip = "" };
            // More Settings is bound to CmdSetLOD300.
            var pbtn1 = CreateButton<CmdSetLOD300>("btnmoresettings", "More Settings", "More Settings", Properties.Resources.moreSettings);
            var stacked2 = panel.AddStackedItems(cmb4, cmb5, pbtn1);
            RI_cmb_3 = (ComboBox)stacked2[0];
            RI_cmb_3.Enabled = false;
            RI_cmb_4 = (ComboBox)stacked2[1];
            RI_cmb_4.Enabled = false;
            RI_MoreSetting = stacked2[2];
            RI_MoreSetting.Enabled = false;

            var pbtn2 = CreateButton<Cmd_SaveSetting>("btnok", "Ok", "Set current settings", Properties.Resources.ok);
            var pbtn3 = CreateButton<Cmd_CancelSetting>("btncancel", "Cancel", "Cancel current settings", Properties.Resources.cancel);
            // Cancel is stacked first, so stacked3[0] is Cancel and stacked3[1] is Ok; the
            // assignments below depend on this order.
            var stacked3 = panel.AddStackedItems(pbtn3, pbtn2);
            stacked3[0].Visible = false;
            stacked3[1].Visible = false;
            stacked3[0].Enabled = false;
            stacked3[1].Enabled = false;
            RI_Set_Cancel = stacked3[0];
            RI_Set_Ok = stacked3[1];

            // Resizing runs last so that it sees all five combos on the panel.
            UIRibbonTweaks.ResizeComboboxes(RibbonIds.Tab, panel.Name);
        }
        #endregion

        #region LOD100 Panel Buttons

        /// <summary>
        /// Shared enable/disable group. Build and Cmd_NewSetting disable it; Cmd_DeleteSetting
        /// disables it once no setting remains; Cmd_SaveSetting and SetDefaultBySetting enable it.
        /// </summary>
        private static List<RibbonItem> RI_FunctionalRibbonItems = new List<RibbonItem>();

        /// <summary>
        /// Sketch is added directly to the panel and joins the functional group.
        /// </summary>
        private static void BuildLOD100Panel(RibbonPanel panel)
        {
            var pbtn1 = CreateButton<CmdSketch>("btnsketch", "Sketch", "Sketch busway with current settings", Properties.Resources.sketch);
            var pbtn_sketch = panel.AddItem(pbtn1);
            pbtn_sketch.Enabled = false;
            RI_FunctionalRibbonItems.Add(pbtn_sketch);

            var img = ImageUtil.GetImageSource(Properties.Resources.apply);
            var apply = new PulldownButtonData("sbapply", "Apply") { ToolTip = "Apply", Image = img, LargeImage = img };
        }
        #endregion

        #region LOD300 Panel Buttons
        /// <summary>
        /// Split and Un-split join the functional group without their own field, so they are only
        /// ever toggled through the list.
        /// </summary>
        private static void BuildLOD300Panel(RibbonPanel panel)
        {
            var pbtn5 = CreateButton<CmdSplit>("btnsplit", "Split", "Split busway component", Properties.Resources.split);
            RI_FunctionalRibbonItems.Add(panel.AddItem(pbtn5));

            var pbtn6 = CreateButton<CmdUnsplit>("btnunsplit", "Un-split", "Un-split component", Properties.Resources.unsplit);
            RI_FunctionalRibbonItems.Add(panel.AddItem(pbtn6));
        }
        #endregion

        #region Components Panel Buttons
        /// <summary>
        /// All six insert buttons join the functional group. Straights reuses the sketch icon, and
        /// Accessories runs CmdSetLOD300.
        /// </summary>
        private static void BuildComponentsPanel(RibbonPanel panel)
        {
            var pbtn1 = CreateButton<cmdCmpFeedUnits>("btnfeedunits", "Feed Units", "Insert feed units", Properties.Resources.feedunits);
            var pb1 = panel.AddItem(pbtn1);
            RI_FunctionalRibbonItems.Add(pb1);

            var pbtn2 = CreateButton<cmdCmpStraights>("btnstraights", "Straights", "Insert straights", Properties.Resources.sketch);
            var pb2 = panel.AddItem(pbtn2);
            RI_FunctionalRibbonItems.Add(pb2);

            var pbtn3 = CreateButton<cmdCmpElbows>("btnelbows", "Elbows", "Insert elbows", Properties.Resources.elbows);
            var pb3 = panel.AddItem(pbtn3);
            RI_FunctionalRibbonItems.Add(pb3);

            var pbtn4 = CreateButton<cmdCmpAdditionals>("btnadditional", "Additional\nElements", "Insert additional elements", Properties.Resources.additionals);
            var pb4 = panel.AddItem(pbtn4);
            RI_FunctionalRibbonItems.Add(pb4);

            var pbtn5 = CreateButton<cmdCmpTapoffs>("btntapoff", "Tap-off units", "Insert tap-off units", Properties.Resources.tapoffunits);
            var pb5 = panel.AddItem(pbtn5);
            RI_FunctionalRibbonItems.Add(pb5);

            var pbtn6 = CreateButton<CmdSetLOD300>("btnaccessories", "Accessories", "Insert accessories", Properties.Resources.accessories);
            var pb6 = panel.AddItem(pbtn6);
            RI_FunctionalRibbonItems.Add(pb6);
        }
        #endregion

        #region Options Panel Buttons
        /// <summary>
        /// List_RI is a struct, so it is passed by ref to let the helper read the pulldown and list
        /// assigned here.
        /// </summary>
        private static void BuildOptionsPanel(RibbonPanel panel)
        {
            var list = new List_RI();

            var img = ImageUtil.GetImageSource(Properties.Resources.options);
            var pulldown = new PulldownButtonData("sboptions", "Options") { ToolTip = "Options", Image = img, LargeImage = img };
            list.pulldown = panel.AddItem(pulldown) as PulldownButton;

            list.pushdowns = new List<PushButton>();
            AddPulldownButton<CmdSetLOD100>("sb3_1", "Option1", "", null, ref list);
            AddPulldownButton<CmdSetLOD300>("sb3_2", "Option2", "", null, ref list);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Binds a button to TCmd through this assembly's path and the command's full type name. A
        /// null image gives no icon, and a null tooltip becomes an empty string.
        /// </summary>
        private static PushButtonData CreateButton<TCmd>(
            string id, string text, string tooltip, System.Drawing.Bitmap image
        ) where TCmd : IExternalCommand
        {
            var bmp = image != null ? ImageUtil.GetImageSource(image) : null;
            return new PushButtonData(id, text, Assembly.GetExecutingAssembly().Location, typeof(TCmd).FullName)
            {
                ToolTip = tooltip ?? "",
                Image = bmp,
                LargeImage = bmp
            };
        }

        /// <summary>
        /// Index 0, "Material?", is a placeholder. CheckIfSettingValidity rejects it and the
        /// commands reset to it.
        /// </summary>
        private static void FillCombobox_Material()
        {
            if (RI_cmb_Material != null)
            {
                string[] valStrings = { "Material?", "Aluminium", "Copper" };
                foreach (string str in valStrings)
                {
                    // Member ids are "ctry_" plus the text with spaces turned into underscores,
                    // for example "Copper" becomes "ctry_Copper".
                    ComboBoxMemberData cmbData = new ComboBoxMemberData("ctry_" + str.Replace(" ", "_"), str);
                    RI_cmb_Material.AddItem(cmbData);
                }

                // Copies the chosen text into CurrentSetting whenever one exists. During an edit,
                // CurrentSetting is the same object as ActiveSetting, so changes land directly on
                // the saved setting.
                RI_cmb_Material.CurrentChanged += (_, __) =>
                {
                    ComboBoxMember cmb = RI_cmb_Material.Current;
                    if (cmb != null && RibbonContext.CurrentSetting != null) RibbonContext.CurrentSetting.MaterialStr = cmb.ItemText;
                };
            }
        }

        /// <summary>
        /// Index 0, "Rating?", is a placeholder. The remaining entries are currents from 400 A up
        /// to 6300 A.
        /// </summary>
        private static void FillCombobox_Rating()
        {
            if (RI_cmb_Rating != null)
            {
                string[] valStrings = { "Rating?", "400 A", "630 A", "800 A", "1000 A", "1250 A", "1600 A", "2000 A", "2500 A", "3200 A", "4000 A", "5000 A", "6300 A" };
                foreach (string str in valStrings)
                {
                    // For example, "400 A" becomes the id "ctry_400_A", keeping ids unique because
                    // every text is distinct.
                    ComboBoxMemberData cmbData = new ComboBoxMemberData("ctry_" + str.Replace(" ", "_"), str);
                    RI_cmb_Rating.AddItem(cmbData);
                }

                // Same write-through as the Material handler, but into RatingStr.
                RI_cmb_Rating.CurrentChanged += (_, __) =>
                {
                    ComboBoxMember cmb = RI_cmb_Rating.Current;
                    if (cmb != null && RibbonContext.CurrentSetting != null) RibbonContext.CurrentSetting.RatingStr = cmb.ItemText;
                };
            }
        }

        /// <summary>
        /// Compares each combo's current member with its placeholder at index 0. Rating is checked
        /// first, so at most one message is shown per call.
        /// </summary>
        public static bool CheckIfSettingValidity()
        {
            if (RI_cmb_Rating.Current == RI_cmb_Rating.GetItems()[0])
            {
                MessageBox.Show("Please select a proper rating!");
                return false;
            }
            else if (RI_cmb_Material.Current == RI_cmb_Material.GetItems()[0])
            {
                MessageBox.Show("Please select a proper material!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes the given saved setting both the active and current one, selects the combo members
        /// whose text matches it, and unlocks the functional group.
        /// </summary>
        private static void SetDefaultBySetting(SettingsModel setting)
        {
            RibbonContext.ActiveSetting = setting;
            RibbonContext.CurrentSetting = setting;

            // Members are matched by ItemText, so the stored strings must equal a combo entry
            // exactly, for example "630 A".
            RI_cmb_Rating.Current = RI_cmb_Rating.GetItems().FirstOrDefault(x => x.ItemText == setting.RatingStr);
            RI_cmb_Material.Current = RI_cmb_Material.GetItems().FirstOrDefault(x => x.ItemText == setting.MaterialStr);

            foreach (RibbonItem ritem in RI_FunctionalRibbonItems)
            {
                ritem.Enabled = true;
            }
        }

        /// <summary>
        /// Returns the lowest slot 0–9 that no setting uses. For example, used nums {0, 1, 3} give
        /// 2; when all ten are taken it returns -1. The limit of ten matches Cmd_setting_0 to
        /// Cmd_setting_9.
        /// </summary>
        private static int GetCommandNumForSetting(List<SettingsModel> settings)
        {
            for (int i = 0; i < 10; i++)
            {
                SettingsModel setting = settings.FirstOrDefault(x => x.num == i);
                if (setting == null)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Carries the pushbuttons created inside the Run Settings pulldown, in creation order.
        /// </summary>
        private struct SettingList_RI
        {
            public List<PushButton> pushdowns;
        }

        /// <summary>
        /// Pairs a pulldown with the pushbuttons added to it.
        /// </summary>
        private struct List_RI
        {
            public PulldownButton pulldown;
            public List<PushButton> pushdowns;
        }

        /// <summary>
        /// Adds the button to RI_SettingList, not to the list's own pulldown, so RI_SettingList
        /// must already be set. If it is null, a null entry is still appended, which keeps the
        /// indices stable.
        /// </summary>
        private static void AddSettingListButton<TCmd>(string id, string text, string tooltip, System.Drawing.Bitmap image, ref SettingList_RI list) where TCmd : IExternalCommand
        {
            var img = ImageUtil.GetImageSource(image);
            var pbd = new PushButtonData(id, text, Assembly.GetExecutingAssembly().Location, typeof(TCmd).FullName)
            { 
                ToolTip = tooltip ?? "",
                Image = img, 
                LargeImage = img
            };
            var pbtn = RI_SettingList?.AddPushButton(pbd);

            list.pushdowns.Add(pbtn);
        }

        /// <summary>
        /// Adds to the pulldown stored in the struct and appends the result, even when it is null.
        /// A null image is allowed here, unlike in AddSettingListButton.
        /// </summary>
        private static void AddPulldownButton<TCmd>(string id, string text, string tooltip, System.Drawing.Bitmap image, ref List_RI list) where TCmd : IExternalCommand
        {
            var img = image != null ? ImageUtil.GetImageSource(image) : null;
            var pbd = new PushButtonData(id, text, Assembly.GetExecutingAssembly().Location, typeof(TCmd).FullName)
            {
                ToolTip = tooltip ?? "",
                Image = img,
                LargeImage = img
            };
            var pbtn = list.pulldown?.AddPushButton(pbd);

            list.pushdowns.Add(pbtn);
        }
        #endregion

        #region Busways Panel Commands
        /// <summary>
        /// Starts a new setting: shows Ok/Cancel, unlocks the editing controls, and locks the
        /// functional group so nothing runs on a half-made setting. isEditMode is not set here, so
        /// Save and Cancel treat this as a new setting.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_NewSetting : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                RI_Set_Cancel.Visible = true;
                RI_Set_Ok.Visible = true;
                RI_Set_Cancel.Enabled = true;
                RI_Set_Ok.Enabled = true;

                RI_cmb_Rating.Enabled = true;
                RI_cmb_Material.Enabled = true;
                RI_cmb_2.Enabled = true;
                RI_cmb_3.Enabled = true;
                RI_cmb_4.Enabled = true;
                RI_MoreSetting.Enabled = true;

                foreach (RibbonItem ritem in RI_FunctionalRibbonItems)
                {
                    ritem.Enabled = false;
                }

                // A fresh model becomes current before the combos are reset; the placeholder texts
                // are then copied into it explicitly below.
                RibbonContext.CurrentSetting = new SettingsModel();
                RI_cmb_Rating.Current = RI_cmb_Rating.GetItems()[0];
                RI_cmb_Material.Current = RI_cmb_Material.GetItems()[0];

                RibbonContext.CurrentSetting.RatingStr = RI_cmb_Rating.Current.ItemText;
                RibbonContext.CurrentSetting.MaterialStr = RI_cmb_Material.Current.ItemText;

                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Hides Ok/Cancel and locks the editing controls. In edit mode it rolls back the active
        /// setting; otherwise it discards the new one.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_CancelSetting : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                RI_cmb_Rating.Enabled = false;
                RI_cmb_Material.Enabled = false;
                RI_cmb_2.Enabled = false;
                RI_cmb_3.Enabled = false;
                RI_cmb_4.Enabled = false;
                RI_MoreSetting.Enabled = false;

                RI_Set_Ok.Enabled = false;
                RI_Set_Ok.Visible = false;

                RI_Set_Cancel.Enabled = false;
                RI_Set_Cancel.Visible = false;

                if (RibbonContext.isEditMode)
                {
                    // The combo handlers have been writing into ActiveSetting through
                    // CurrentSetting, so its fields are restored from the PreSetting snapshot
                    // taken by Cmd_EditSetting.
                    var activeSetting = RibbonContext.ActiveSetting;
                    activeSetting.RatingStr = RibbonContext.PreSetting.RatingStr;
                    activeSetting.MaterialStr = RibbonContext.PreSetting.MaterialStr;

                    RI_cmb_Rating.Current = RI_cmb_Rating.GetItems().FirstOrDefault(x => x.ItemText == activeSetting.RatingStr);
                    RI_cmb_Material.Current = RI_cmb_Material.GetItems().FirstOrDefault(x => x.ItemText == activeSetting.MaterialStr);

                    RibbonContext.isEditMode = false;
                }
                else
                {
                    // A new setting that was never saved is simply dropped, and the combos return
                    // to their placeholders.
                    RibbonContext.CurrentSetting = null;
                    RI_cmb_Rating.Current = RI_cmb_Rating.GetItems()[0];
                    RI_cmb_Material.Current = RI_cmb_Material.GetItems()[0];
                }

                return Result.Succeeded;
            }
        }

        [Transaction(TransactionMode.Manual)]
        public class Cmd_SaveSetting : IExternalCommand
        {
            /// <summary>
            /// An invalid choice returns Succeeded with the editing controls still open, so the
            /// user can correct it and press Ok again.
            /// </summary>
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                if (!CheckIfSettingValidity()) return Result.Succeeded;
                int cmdNum = -1;
                // A slot is needed only for a new setting, because an edited setting keeps its num
                // and button.
                if (!RibbonContext.isEditMode)
                {
                    cmdNum = GetCommandNumForSetting(RibbonContext.SavedSettings);
                    if (cmdNum == -1)
                    {
                        MessageBox.Show("Settings limit is reached.\nPlease remove a setting and try to save again.");
                        return Result.Succeeded;
                    }
                }
                RI_cmb_Rating.Enabled = false;
                RI_cmb_Material.Enabled = false;
                RI_cmb_2.Enabled = false;
                RI_cmb_3.Enabled = false;
                RI_cmb_4.Enabled = false;
                RI_MoreSetting.Enabled = false;

                RI_Set_Ok.Enabled = false;
                RI_Set_Ok.Visible = false;

                RI_Set_Cancel.Enabled = false;
                RI_Set_Cancel.Visible = false;

                // Edit and Remove become usable once any setting has been saved.
                RI_Set_Remove.Enabled = true;
                RI_Set_Edit.Enabled = true;

                foreach (RibbonItem ritem in RI_FunctionalRibbonItems)
                {
                    ritem.Enabled = true;
                }

                if (RibbonContext.isEditMode)
                {
                    // When editing, no new button is made; the existing one is found by the
                    // setting's id and relabelled with its title.
                    var panel = EnsurePanel(App, RibbonIds.Panel_Busways);
                    UIRibbonTweaks.ChangeSettingName(panel, RibbonContext.ActiveSetting.id, RibbonContext.ActiveSetting.Title);

                    RibbonContext.isEditMode = false;
                }
                else
                {
                    // The saved setting is a clone, so later edits to the original model in
                    // CurrentSetting do not reach it.
                    RibbonContext.ActiveSetting = RibbonContext.CurrentSetting.Clone();
                    // The GUID serves as both the setting id and the button name, which lets
                    // ChangeSettingName and RemoveSettingItem find the button.
                    var guid = Guid.NewGuid().ToString();
                    RibbonContext.ActiveSetting.num = cmdNum;
                    RibbonContext.ActiveSetting.id = guid;
                    RibbonContext.SavedSettings.Add(RibbonContext.ActiveSetting);
                    var psb = default(PushButtonData);
                    // cmdNum is 0–9 here because -1 has already returned. For example, slot 2
                    // binds Cmd_setting_2, which looks up the saved setting with num 2.
                    switch (cmdNum)
                    {
                        case 0: psb = CreateButton<Cmd_setting_0>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 1: psb = CreateButton<Cmd_setting_1>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 2: psb = CreateButton<Cmd_setting_2>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 3: psb = CreateButton<Cmd_setting_3>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 4: psb = CreateButton<Cmd_setting_4>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 5: psb = CreateButton<Cmd_setting_5>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 6: psb = CreateButton<Cmd_setting_6>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 7: psb = CreateButton<Cmd_setting_7>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 8: psb = CreateButton<Cmd_setting_8>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        case 9: psb = CreateButton<Cmd_setting_9>(guid, RibbonContext.ActiveSetting.Title, "", null); break;
                        default: break;
                    }
                    // The button data is kept on the model alongside its num and id.
                    RibbonContext.ActiveSetting.PushButtonData = psb;
                    RI_SettingList.AddPushButton(psb);
                }
                return Result.Succeeded;
            }
        }

        [Transaction(TransactionMode.Manual)]
        public class Cmd_DeleteSetting : IExternalCommand
        {
            /// <summary>
            /// Removes the active setting's button and model. Its num becomes free again for
            /// GetCommandNumForSetting.
            /// </summary>
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                // ActiveSetting is null after a delete, so a second Delete, or an Edit, returns
                // here until a setting is picked or saved.
                if (RibbonContext.ActiveSetting == null) return Result.Succeeded;
                RI_cmb_Rating.Current = RI_cmb_Rating.GetItems()[0];
                RI_cmb_Material.Current = RI_cmb_Material.GetItems()[0];
                var panel = EnsurePanel(App, RibbonIds.Panel_Busways);
                UIRibbonTweaks.RemoveSettingItem(panel, RibbonContext.ActiveSetting.id);
                RibbonContext.SavedSettings.Remove(RibbonContext.ActiveSetting);
                RibbonContext.ActiveSetting = null;
                // Controls are locked again only when no saved setting remains; otherwise Edit and
                // Remove stay enabled.
                if (RibbonContext.SavedSettings.Count == 0)
                {
                    RI_Set_Edit.Enabled = false;
                    RI_Set_Remove.Enabled = false;

                    foreach (RibbonItem ritem in RI_FunctionalRibbonItems)
                    {
                        ritem.Enabled = false;
                    }
                }
                return Result.Succeeded;
            }
        }

        [Transaction(TransactionMode.Manual)]
        public class Cmd_EditSetting : IExternalCommand
        {
            /// <summary>
            /// Opens the active setting for editing. CurrentSetting aliases it so the combo
            /// handlers edit it directly, PreSetting holds a clone for Cancel to restore, and
            /// isEditMode routes both Save and Cancel.
            /// </summary>
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                if (RibbonContext.ActiveSetting == null) return Result.Succeeded;
                RI_Set_Ok.Enabled = true;
                RI_Set_Ok.Visible = true;

                RI_Set_Cancel.Enabled = true;
                RI_Set_Cancel.Visible = true;

                RI_cmb_Rating.Enabled = true;
                RI_cmb_Material.Enabled = true;
                RI_cmb_2.Enabled = true;
                RI_cmb_3.Enabled = true;
                RI_cmb_4.Enabled = true;
                RI_MoreSetting.Enabled = true;

                RibbonContext.CurrentSetting = RibbonContext.ActiveSetting;
                RibbonContext.PreSetting = RibbonContext.ActiveSetting.Clone();
                RibbonContext.isEditMode = true;
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot command for num 0: it picks the saved setting with num 0 and makes it active
        /// through SetDefaultBySetting.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_0 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 0);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 1 command, bound by Cmd_SaveSetting when a new setting receives num 1.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_1 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 1);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 2 command; same lookup-and-activate as slot 0.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_2 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 2);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 3 command; the num it searches for must match its place in Cmd_SaveSetting's
        /// switch.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_3 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 3);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 4 command; same lookup-and-activate as slot 0.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_4 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 4);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 5 command; same lookup-and-activate as slot 0.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_5 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 5);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 6 command; same lookup-and-activate as slot 0.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_6 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 6);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 7 command; same lookup-and-activate as slot 0.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_7 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 7);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 8 command; same lookup-and-activate as slot 0.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_8 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 8);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// Slot 9 command, the last of the ten slots that GetCommandNumForSetting can hand out.
        /// </summary>
        [Transaction(TransactionMode.Manual)]
        public class Cmd_setting_9 : IExternalCommand
        {
            public Result Execute(ExternalCommandData data, ref string msg, ElementSet set)
            {
                var setting = RibbonContext.SavedSettings.FirstOrDefault(x => x.num == 9);
                SetDefaultBySetting(setting);
                return Result.Succeeded;
            }
        }
        #endregion
    }
}
