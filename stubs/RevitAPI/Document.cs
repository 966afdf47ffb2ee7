// Stand-in for Revit's API (RevitAPI.dll): an in-memory document with Revit's transaction rules. Revit is not rebuilt here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_CableTrayFitting = -2008126,
        OST_CableTray = -2008130
    }

    public enum BuiltInParameter
    {
        CURVE_ELEM_LENGTH = -1004005,
        RBS_CABLETRAY_HEIGHT_PARAM = -1140122,
        RBS_CABLETRAY_WIDTH_PARAM = -1140123,
        RBS_CABLETRAY_WIDTH_TYPE_PARAM = -1140125
    }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        private readonly int value;

        public ElementId(int id)
        {
            value = id;
        }

        internal int Value => value;

        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is ElementId other && other.value == value;
        public override int GetHashCode() => value;
        public static bool operator ==(ElementId left, ElementId right) => Equals(left, right);
        public static bool operator !=(ElementId left, ElementId right) => !Equals(left, right);
    }

    /// <summary>
    /// Empty in this stub, unlike Revit's ElementSet, which is a collection of elements.
    /// </summary>
    public class ElementSet
    {
    }

    public class CategorySet
    {
    }

    public class View
    {
    }

    public class Category
    {
        internal Category(BuiltInCategory category)
        {
            Id = new ElementId((int)category);
        }

        public ElementId Id { get; }
    }

    public class Reference
    {
        private readonly GeometryObject geometryObject;

        // A pick: the element, the point clicked on it, and the face clicked if any.
        public Reference(Element element, XYZ globalPoint, GeometryObject geometryObject = null)
        {
            ElementId = element.Id;
            GlobalPoint = globalPoint;
            this.geometryObject = geometryObject;
        }

        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
        internal GeometryObject GeometryObject => geometryObject;
    }

    public class Parameter
    {
        private readonly Element element;
        private object value;

        internal Parameter(Element element, ElementId id, object value)
        {
            this.element = element;
            Id = id;
            this.value = value;
        }

        public ElementId Id { get; }

        public double AsDouble() => value is double d ? d : 0;
        public string AsString() => value as string;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>
        /// Accepts any value and always returns true in this stub. Revit refuses read-only
        /// parameters and values of the wrong storage type.
        /// </summary>
        public bool Set(double newValue) => Assign(newValue);
        public bool Set(ElementId newValue) => Assign(newValue);

        private bool Assign(object newValue)
        {
            object old = value;
            element.Document.Changed(() => value = old);
            value = newValue;
            return true;
        }
    }

    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private readonly Dictionary<string, ElementId> parameterIds = new Dictionary<string, ElementId>();
        private int nextId = 100000;

        public Document()
        {
            Create = new Creation.Document(this);
            Application = new ApplicationServices.Application();
        }

        public Creation.Document Create { get; }
        public ApplicationServices.Application Application { get; }
        /// <summary>
        /// Always false in this stub; Revit reports true for a family document.
        /// </summary>
        public bool IsFamilyDocument => false;

        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => elements.Values.ToList();

        public Element GetElement(ElementId id)
        {
            return id != null && elements.TryGetValue(id.Value, out Element element) ? element : null;
        }

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        /// <summary>
        /// Returns nothing and removes only this one element in this stub. Revit's Delete also
        /// removes dependent elements and returns the ids it deleted.
        /// </summary>
        public void Delete(ElementId elementId)
        {
            Element element = GetElement(elementId) ?? throw new ArgumentException("The element does not exist in the document.");
            Changed(() => elements[elementId.Value] = element);
            elements.Remove(elementId.Value);
        }

        public void Delete(ICollection<ElementId> elementIds)
        {
            foreach (ElementId id in elementIds.ToList())
            {
                Delete(id);
            }
        }

        /// <summary>
        /// Does nothing in this stub; Revit updates the geometry and derived values of changed
        /// elements here.
        /// </summary>
        public void Regenerate()
        {
        }

        internal bool Contains(Element element) => GetElement(element.Id) == element;

        // Registers a new element: a model change, or content loaded with the project.
        internal ElementId Add(Element element, bool isModelChange)
        {
            int key = nextId++;
            if (isModelChange)
            {
                Changed(() => elements.Remove(key));
                OpenTransaction.Added.Add(new ElementId(key));
            }
            elements[key] = element;
            return new ElementId(key);
        }

        // Every model change passes here: outside a transaction Revit refuses it.
        internal void Changed(Action undo)
        {
            if (OpenTransaction == null)
            {
                throw new InvalidOperationException("Attempt to modify the model outside of a transaction.");
            }
            OpenTransaction.Undo.Push(undo);
        }

        internal ElementId ParameterId(string name)
        {
            if (!parameterIds.TryGetValue(name, out ElementId id))
            {
                id = new ElementId(nextId++);
                parameterIds[name] = id;
            }
            return id;
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;

        public Transaction(Document document) : this(document, null)
        {
        }

        public Transaction(Document document, string name)
        {
            this.document = document;
            this.name = name;
        }

        internal Stack<Action> Undo { get; } = new Stack<Action>();
        internal List<ElementId> Added { get; } = new List<ElementId>();

        /// <summary>
        /// Start and Commit return nothing in this stub, while Revit's return a TransactionStatus.
        /// </summary>
        public void Start() => Start(name);

        public void Start(string transactionName)
        {
            if (document.OpenTransaction != null)
            {
                throw new InvalidOperationException("Starting a new transaction is not permitted while another transaction is open.");
            }
            name = transactionName;
            document.OpenTransaction = this;
        }

        public void Commit()
        {
            if (document.OpenTransaction != this)
            {
                throw new InvalidOperationException("The transaction has not been started.");
            }
            document.OpenTransaction = null;
            Undo.Clear();
            // The event here carries only added ids, while Revit's DocumentChangedEventArgs also
            // reports modified and deleted ones.
            List<ElementId> added = Added.Where(id => document.GetElement(id) != null).ToList();
            document.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(document, added));
        }

        public void Dispose()
        {
            if (document.OpenTransaction != this) return;
            document.OpenTransaction = null;
            while (Undo.Count > 0)
            {
                Undo.Pop()();
            }
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        /// <summary>
        /// This stub enumerates every element even with no filter applied, whereas Revit throws
        /// when an unfiltered collector is iterated.
        /// </summary>
        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(e => e.Category != null && e.Category.Id == new ElementId((int)category));
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.GetElement(elementId).Rotate(axis.Origin, axis.Direction, angle);
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> addedIds;

        internal DocumentChangedEventArgs(Document document, ICollection<ElementId> addedIds)
        {
            this.document = document;
            this.addedIds = addedIds;
        }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => addedIds;
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        // 1/32 inch, in feet, as Revit's
        public double ShortCurveTolerance => 1.0 / 384;

        public event EventHandler<DB.Events.DocumentChangedEventArgs> DocumentChanged;

        internal void RaiseDocumentChanged(DB.Events.DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException() : base("The user aborted the pick operation.")
        {
        }
    }
}
