// Stand-in for Revit's API (RevitAPIUI.dll): commands, the user's picks and the ribbon. Revit is not rebuilt here.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Cancelled,
        Failed
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
        }

        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();

        // The points the user will click to place instances, in order.
        public Queue<XYZ> PlacementPoints { get; } = new Queue<XYZ>();

        /// <summary>
        /// Each call places exactly one instance at the next queued point, in a transaction of its
        /// own, and throws OperationCanceledException once the queue is empty. In Revit the user
        /// may place several instances before cancelling.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (PlacementPoints.Count == 0) throw new Exceptions.OperationCanceledException();
            using (Transaction transaction = new Transaction(Document, "Place instance"))
            {
                transaction.Start();
                Document.Create.NewFamilyInstance(PlacementPoints.Dequeue(), familySymbol, DB.Structure.StructuralType.NonStructural);
                transaction.Commit();
            }
        }
    }

    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction)
        {
            // This writes a line to the console. Revit shows a modal dialog.
            Console.WriteLine(title + ": " + mainInstruction);
        }
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.ContainsKey(tabName)) throw new ArgumentException("The tab already exists.");
            tabs[tabName] = new List<RibbonPanel>();
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => tabs[tabName];

        /// <summary>
        /// Panel names are not checked here. Revit throws when the tab already has a panel with
        /// that name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new RibbonPanel(panelName);
            tabs[tabName].Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData.CreateItem();
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { AddItem(item1), AddItem(item2) };
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) => new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };
    }

    public class RibbonItem
    {
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
    }

    public class PulldownButton : RibbonItem
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        /// <summary>
        /// The button data is ignored here, so the new button carries no text, image or command.
        /// </summary>
        public PushButton AddPushButton(PushButtonData buttonData)
        {
            PushButton button = new PushButton();
            items.Add(button);
            return button;
        }

        public void AddSeparator()
        {
        }
    }

    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> items = new List<ComboBoxMember>();
        private ComboBoxMember current;

        public event EventHandler CurrentChanged;

        public ComboBoxMember AddItem(ComboBoxMemberData memberData)
        {
            ComboBoxMember member = new ComboBoxMember(memberData.Text);
            items.Add(member);
            if (current == null) current = member;
            return member;
        }

        public ComboBoxMember Current
        {
            get => current;
            set
            {
                current = value;
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IList<ComboBoxMember> GetItems() => items;
    }

    public class ComboBoxMember
    {
        internal ComboBoxMember(string itemText)
        {
            ItemText = itemText;
        }

        public string ItemText { get; }
    }

    public abstract class RibbonItemData
    {
        public string ToolTip { get; set; }

        internal abstract RibbonItem CreateItem();
    }

    public abstract class ButtonData : RibbonItemData
    {
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        /// <summary>
        /// All arguments are ignored, so no button here is bound to a command class. Revit stores
        /// them and runs the named class when the button is pressed.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
        }

        internal override RibbonItem CreateItem() => new PushButton();
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text)
        {
        }

        internal override RibbonItem CreateItem() => new PulldownButton();
    }

    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name)
        {
        }

        internal override RibbonItem CreateItem() => new ComboBox();
    }

    public class ComboBoxMemberData
    {
        public ComboBoxMemberData(string name, string text)
        {
            Text = text;
        }

        internal string Text { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Face,
        Element
    }

    public class Selection
    {
        // The user's clicks, in order; each answers from the model as it is when the pick is asked for.
        public Queue<Func<Reference>> Picks { get; } = new Queue<Func<Reference>>();

        /// <summary>
        /// The object type and prompt are ignored. The next queued pick answers, and an empty queue
        /// throws OperationCanceledException, as Revit does when the user presses Esc.
        /// </summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            if (Picks.Count == 0) throw new Exceptions.OperationCanceledException();
            return Picks.Dequeue()();
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    // Only the namespace is used.
    internal class UIEventsNamespace
    {
    }
}
