// Stand-in for Revit's AdWindows.dll: no Revit window exists here, so there is no ribbon to reach.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// In this stub ApplicationWindow is always zero and Ribbon is always null. In Revit they
        /// give the main window's handle and the live ribbon control.
        /// </summary>
        public static IntPtr ApplicationWindow => IntPtr.Zero;
        public static RibbonControl Ribbon => null;
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public Brush CustomPanelTitleBarBackground { get; set; }
        public Brush CustomPanelBackground { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public double Width { get; set; }
    }

    public class RibbonRowPanel : RibbonItem
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonSplitButton : RibbonItem
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }
}
