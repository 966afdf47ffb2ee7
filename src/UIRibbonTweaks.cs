/*
 * Adjusts the Revit ribbon through the Autodesk.Windows ribbon model. Helpers that take tab and
 * panel titles look them up on ComponentManager.Ribbon and do nothing if the ribbon, tab or panel
 * is missing. Helpers that take a Revit RibbonPanel reach its underlying panel through
 * GetAdWinPanel and expect that panel's first item to be a split button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace DRAVEVIO.Tools.Busway
{
    using Autodesk.Revit.UI;
    using Autodesk.Windows;

    public static class UIRibbonTweaks
    {
        public static void ColorPanelBackground(string tabName, string panelName, Color color)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon == null) return;
            var ribbonTab = ribbon.Tabs.FirstOrDefault(t => t.Title == tabName);
            if (ribbonTab == null) return;
            var ribbonPanel = ribbonTab.Panels.FirstOrDefault(p => p.Source.Title == panelName);
            if (ribbonPanel == null) return;
            ribbonPanel.CustomPanelTitleBarBackground = new SolidColorBrush(color);
        }

        public static void InjectBanner(string tabName, string panelName)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon == null) return;
            var ribbonTab = ribbon.Tabs.FirstOrDefault(t => t.Title.Equals(tabName));
            if (ribbonTab == null) return;
            var ribbonPanel = ribbonTab.Panels.FirstOrDefault(p => p.Source?.Title == panelName);
            if (ribbonPanel == null) return;
            var banner = ImageUtil.GetImageSource(Properties.Resources.DRAVEVIOLogo);
            // Freezing makes the image read-only so WPF can share it without change tracking.
            banner.Freeze();
            // Stretch None keeps the logo at its native size, centred horizontally at the top of
            // the panel background.
            ImageBrush bannerImage = new ImageBrush(banner) { Stretch = Stretch.None, AlignmentX = AlignmentX.Center, AlignmentY = AlignmentY.Top };
            ribbonPanel.CustomPanelBackground = bannerImage;

        }

        public static void ResizeComboboxes(string tabName, string panelName)
        {

            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon == null) return;

            var ribbonTab = ribbon.Tabs.FirstOrDefault(t => t.Title.Equals(tabName));
            if (ribbonTab == null) return;
            var ribbonPanel = ribbonTab.Panels.FirstOrDefault(p => p.Source?.Title == panelName);
            if (ribbonPanel == null) return;

            // Only items nested inside row panels are checked; each one whose Id contains "cmb" is
            // set to 80 device-independent units wide, and top-level items are not touched.
            var comboBoxes = ribbonPanel.Source.Items.OfType<RibbonRowPanel>().SelectMany(p => p.Items).Where(c => c.Id.Contains("cmb"));
            foreach (var comboBox in comboBoxes)
            {
                comboBox.Width = 80;
            }




        }



        public static void RemoveSettingItem(Autodesk.Revit.UI.RibbonPanel panel, string buttonId)
        {
            var rbbnPanel = GetAdWinPanel(panel);
            if (rbbnPanel == null) return;
            var adWindowsPanel = rbbnPanel.Source;
            var items = adWindowsPanel.Items.ToList();
            // The cast requires the panel's first item to be a split button. Items are copied to a
            // list so removal does not alter the collection being iterated, and every item whose
            // Id contains buttonId is removed.
            var settingsButton = (RibbonSplitButton)items[0];
            var listItems = settingsButton.Items.ToList();
            foreach (var item in listItems)
            {
                if (item.Id.Contains(buttonId))
                {
                    settingsButton.Items.Remove(item);
                }
            }
        }

        /// <summary>
        /// Renames every split-button item whose Id contains buttonId, using the same first-item
        /// lookup as RemoveSettingItem.
        /// </summary>
        public static void ChangeSettingName(Autodesk.Revit.UI.RibbonPanel panel, string buttonId, string newText)
        {
            var rbbnPanel = GetAdWinPanel(panel);
            if (rbbnPanel == null) return;

            var adWindowsPanel = rbbnPanel.Source;
            var items = adWindowsPanel.Items.ToList();
            var settingsButton = (RibbonSplitButton)items[0];
            var listItems = settingsButton.Items.ToList();
            foreach (var item in listItems)
            {
                if (item.Id.Contains(buttonId))
                {
                    item.Text = newText;
                }
            }
        }



        public static Autodesk.Windows.RibbonPanel GetAdWinPanel(Autodesk.Revit.UI.RibbonPanel revitPanel)
        {

            // Reflection reads the non-public instance property RibbonPanel first; the method
            // returns null if neither it nor the field yields an Autodesk.Windows panel.
            var prop = revitPanel.GetType().GetProperty("RibbonPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (prop?.GetValue(revitPanel) is Autodesk.Windows.RibbonPanel winPanel) return winPanel;

            // Fallback to the private field
            var fieldInfo = revitPanel.GetType().GetField("m_RibbonPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var adWinPanel = fieldInfo?.GetValue(revitPanel) as Autodesk.Windows.RibbonPanel;
            return adWinPanel;
        }
    }
}
