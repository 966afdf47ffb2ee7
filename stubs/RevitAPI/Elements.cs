// Stand-in for Revit's API (RevitAPI.dll): elements, families, cable trays and their connectors. Revit is not rebuilt here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private readonly string name;
        private readonly Category category;
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        private readonly Dictionary<BuiltInParameter, Parameter> builtInParameters = new Dictionary<BuiltInParameter, Parameter>();

        internal Element(Document document, string name, Category category, bool isModelChange)
        {
            Document = document;
            this.name = name;
            this.category = category;
            Id = document.Add(this, isModelChange);
        }

        public ElementId Id { get; }
        public Document Document { get; }
        public virtual string Name => name;
        public virtual Category Category => category;
        public Location Location { get; internal set; }

        /// <summary>
        /// The view argument is ignored in this stub. The box spans only the element's origin and
        /// connector points, or a tray's two ends, not its geometry as in Revit, and an element
        /// with no such points gives null.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            List<XYZ> points = GetPoints().ToList();
            if (points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) => builtInParameters.TryGetValue(parameterId, out Parameter parameter) ? parameter : null;
        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out Parameter parameter) ? parameter : null;
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference.GeometryObject;

        internal virtual IEnumerable<XYZ> GetPoints() => Enumerable.Empty<XYZ>();

        /// <summary>
        /// In this stub, rotating leaves elements other than family instances and cable trays where
        /// they are, though it still needs an open transaction; Revit turns them too.
        /// </summary>
        internal virtual void Rotate(XYZ point, XYZ axis, double angle)
        {
            Document.Changed(() => { });
        }

        internal void AddParameter(string parameterName, object value)
        {
            parameters[parameterName] = new Parameter(this, Document.ParameterId(parameterName), value);
        }

        internal Parameter AddParameter(object value, params BuiltInParameter[] parameterIds)
        {
            Parameter parameter = new Parameter(this, new ElementId((int)parameterIds[0]), value);
            foreach (BuiltInParameter parameterId in parameterIds)
            {
                builtInParameters[parameterId] = parameter;
            }
            return parameter;
        }
    }

    public class ElementType : Element
    {
        private readonly string familyName;

        // Content loaded with the project, such as the types a family-type parameter offers ("1000").
        public ElementType(Document document, string familyName, string name) : this(document, familyName, name, null)
        {
        }

        internal ElementType(Document document, string familyName, string name, Category category) : base(document, name, category, false)
        {
            this.familyName = familyName;
        }

        public string FamilyName => familyName;
    }

    public class Family : Element
    {
        private readonly IDictionary<string, ISet<ElementId>> familyTypeParameterValues;

        // A loaded family; familyTypeParameterValues gives, by parameter name, the types a family-type parameter allows.
        public Family(Document document, string name, BuiltInCategory category, IDictionary<string, ISet<ElementId>> familyTypeParameterValues = null)
            : base(document, name, null, false)
        {
            FamilyCategory = new Category(category);
            this.familyTypeParameterValues = familyTypeParameterValues ?? new Dictionary<string, ISet<ElementId>>();
        }

        internal Category FamilyCategory { get; }

        public ISet<ElementId> GetFamilyTypeParameterValues(ElementId parameterId)
        {
            return familyTypeParameterValues.Where(p => Document.ParameterId(p.Key) == parameterId).Select(p => p.Value).FirstOrDefault()
                ?? new HashSet<ElementId>();
        }
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name, IDictionary<string, object> defaultParameters)
            : base(family.Document, family.Name, name, family.FamilyCategory)
        {
            Family = family;
            DefaultParameters = defaultParameters;
        }

        public Family Family { get; }
        public bool IsActive { get; private set; }
        internal IDictionary<string, object> DefaultParameters { get; }
        internal List<ConnectorDefinition> Connectors { get; } = new List<ConnectorDefinition>();

        public void Activate()
        {
            bool wasActive = IsActive;
            Document.Changed(() => IsActive = wasActive);
            IsActive = true;
        }

        // A connector of the family: where it stands, where it faces, its width direction; with lengthParameter it
        // stands that parameter's value further along the family's X axis.
        public void AddConnector(XYZ origin, XYZ facing, XYZ widthDirection, string lengthParameter = null)
        {
            Connectors.Add(new ConnectorDefinition { Origin = origin, Facing = facing, WidthDirection = widthDirection, LengthParameter = lengthParameter });
        }
    }

    internal class ConnectorDefinition
    {
        public XYZ Origin;
        public XYZ Facing;
        public XYZ WidthDirection;
        public string LengthParameter;
    }

    public class FamilyInstance : Element
    {
        private readonly List<Connector> connectors = new List<Connector>();
        private FamilySymbol symbol;
        private Transform transform;

        internal FamilyInstance(Document document, FamilySymbol symbol, XYZ location) : base(document, null, null, true)
        {
            this.symbol = symbol;
            transform = Transform.Identity(location);
            TakeSymbolParameters();
            MEPModel = new MEPModel(new ConnectorManager(() => connectors.Take(this.symbol.Connectors.Count)));
        }

        public override string Name => symbol.Name;
        public override Category Category => symbol.Category;
        public MEPModel MEPModel { get; }

        public FamilySymbol Symbol
        {
            get => symbol;
            set
            {
                FamilySymbol old = symbol;
                Document.Changed(() => symbol = old);
                symbol = value;
                TakeSymbolParameters();
            }
        }

        // Instance parameters start from the symbol's defaults; a new symbol adds the ones the instance lacks.
        private void TakeSymbolParameters()
        {
            foreach (KeyValuePair<string, object> parameter in symbol.DefaultParameters)
            {
                if (LookupParameter(parameter.Key) == null) AddParameter(parameter.Key, parameter.Value);
            }
            for (int i = connectors.Count; i < symbol.Connectors.Count; i++)
            {
                int index = i;
                connectors.Add(new Connector(this, index, () => ConnectorSystem(index)));
            }
        }

        private Transform ConnectorSystem(int index)
        {
            ConnectorDefinition definition = symbol.Connectors[index];
            XYZ origin = definition.Origin;
            if (definition.LengthParameter != null)
            {
                origin = origin + LookupParameter(definition.LengthParameter).AsDouble() * XYZ.BasisX;
            }
            return new Transform(transform.OfPoint(origin), transform.OfVector(definition.WidthDirection),
                transform.OfVector(definition.Facing.CrossProduct(definition.WidthDirection)), transform.OfVector(definition.Facing));
        }

        // Turns the instance so that its first two connectors face the given directions, the first standing at origin.
        internal void Orient(XYZ origin, XYZ facing0, XYZ facing1)
        {
            XYZ a = symbol.Connectors[0].Facing, b = symbol.Connectors[1].Facing, c = a.CrossProduct(b);
            XYZ cw = facing0.CrossProduct(facing1);
            Transform turned = new Transform(XYZ.Zero, a.X * facing0 + b.X * facing1 + c.X * cw,
                a.Y * facing0 + b.Y * facing1 + c.Y * cw, a.Z * facing0 + b.Z * facing1 + c.Z * cw);
            transform = new Transform(origin - turned.OfVector(symbol.Connectors[0].Origin), turned.BasisX, turned.BasisY, turned.BasisZ);
        }

        internal override IEnumerable<XYZ> GetPoints() => new[] { transform.Origin }.Concat(connectors.Select(c => c.Origin));

        internal override void Rotate(XYZ point, XYZ axis, double angle)
        {
            Transform old = transform;
            Document.Changed(() => transform = old);
            transform = transform.Rotate(point, axis, angle);
        }
    }

    public class MEPModel
    {
        internal MEPModel(ConnectorManager connectorManager)
        {
            ConnectorManager = connectorManager;
        }

        public ConnectorManager ConnectorManager { get; }
    }

    public class MEPCurve : Element
    {
        internal MEPCurve(Document document, string name, Category category) : base(document, name, category, true)
        {
        }

        public ConnectorManager ConnectorManager { get; internal set; }
    }

    public class ConnectorManager
    {
        private readonly Func<IEnumerable<Connector>> connectors;

        internal ConnectorManager(Func<IEnumerable<Connector>> connectors)
        {
            this.connectors = connectors;
        }

        public ConnectorSet Connectors => new ConnectorSet(connectors());
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> connectors;

        internal ConnectorSet(IEnumerable<Connector> connectors)
        {
            this.connectors = connectors.ToList();
        }

        public IEnumerator GetEnumerator() => connectors.GetEnumerator();
    }

    public class Connector
    {
        private readonly List<Connector> refs = new List<Connector>();
        private readonly Func<Transform> coordinateSystem;

        internal Connector(Element owner, int id, Func<Transform> coordinateSystem)
        {
            Owner = owner;
            Id = id;
            this.coordinateSystem = coordinateSystem;
        }

        public int Id { get; }
        public Element Owner { get; }

        // Origin, BasisZ facing out of the owner, BasisX the width direction
        public Transform CoordinateSystem => coordinateSystem();
        public XYZ Origin => CoordinateSystem.Origin;

        // Connections to deleted elements are left out.
        public ConnectorSet AllRefs => new ConnectorSet(refs.Where(c => c.Owner.Document.Contains(c.Owner)));
        public bool IsConnected => AllRefs.Cast<Connector>().Any();

        public void ConnectTo(Connector connector)
        {
            Owner.Document.Changed(() => Part(connector));
            refs.Add(connector);
            connector.refs.Add(this);
        }

        public void DisconnectFrom(Connector connector)
        {
            Owner.Document.Changed(() => { refs.Add(connector); connector.refs.Add(this); });
            Part(connector);
        }

        private void Part(Connector connector)
        {
            refs.Remove(connector);
            connector.refs.Remove(this);
        }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Document document, Curve curve) : base(document, "Model Lines", null, true)
        {
            Location = new LocationCurve(curve);
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTrayType : Element
    {
        // A cable tray type of the project; elbow is the fitting its routing preferences place at a turn.
        public CableTrayType(Document document, string name, FamilySymbol elbow) : base(document, name, null, false)
        {
            Elbow = elbow;
        }

        internal FamilySymbol Elbow { get; }
    }

    public class CableTray : MEPCurve
    {
        private readonly Connector[] connectors;
        private XYZ start;
        private XYZ end;
        private XYZ normal;

        private CableTray(Document document, CableTrayType type, XYZ start, XYZ end)
            : base(document, type.Name, new Category(BuiltInCategory.OST_CableTray))
        {
            TrayType = type;
            this.start = start;
            this.end = end;
            XYZ direction = (end - start).Normalize();
            XYZ widthDirection = XYZ.BasisZ.CrossProduct(direction);
            if (widthDirection.IsZeroLength()) widthDirection = XYZ.BasisX;
            normal = direction.CrossProduct(widthDirection).Normalize();
            Location = new LocationCurve(Line.CreateBound(start, end));
            connectors = new[] { new Connector(this, 0, () => EndSystem(0)), new Connector(this, 1, () => EndSystem(1)) };
            ConnectorManager = new ConnectorManager(() => connectors);
            AddParameter(start.DistanceTo(end), BuiltInParameter.CURVE_ELEM_LENGTH);
            AddParameter(0.0, BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, BuiltInParameter.RBS_CABLETRAY_WIDTH_TYPE_PARAM);
            AddParameter(0.0, BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM);
        }

        internal CableTrayType TrayType { get; }

        // Up for a level tray
        public XYZ CurveNormal => normal;

        /// <summary>
        /// levelId is ignored in this stub; Revit uses it as the tray's reference level.
        /// </summary>
        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            if (startPoint.DistanceTo(endPoint) < document.Application.ShortCurveTolerance) throw new ArgumentException("The points are too close.");
            return new CableTray(document, (CableTrayType)document.GetElement(cableTrayType), startPoint, endPoint);
        }

        private Transform EndSystem(int index)
        {
            XYZ facing = index == 0 ? (start - end).Normalize() : (end - start).Normalize();
            return new Transform(index == 0 ? start : end, normal.CrossProduct(facing), normal, facing);
        }

        internal override IEnumerable<XYZ> GetPoints() => new[] { start, end };

        internal override void Rotate(XYZ point, XYZ axis, double angle)
        {
            XYZ oldStart = start, oldEnd = end, oldNormal = normal;
            Document.Changed(() => { start = oldStart; end = oldEnd; normal = oldNormal; Location = new LocationCurve(Line.CreateBound(start, end)); });
            start = start.Rotate(point, axis, angle);
            end = end.Rotate(point, axis, angle);
            normal = normal.Rotate(XYZ.Zero, axis, angle);
            Location = new LocationCurve(Line.CreateBound(start, end));
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    // Only the namespace is used.
    internal class PlumbingNamespace
    {
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    public class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// The sketch plane is ignored in this stub. Revit draws the curve on it and refuses a
        /// curve that does not lie in it.
        /// </summary>
        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane) => new ModelCurve(document, geometryCurve);

        /// <summary>
        /// The face reference and reference direction are ignored in this stub: the instance is
        /// placed unhosted at location in its family's own orientation. Revit hosts it on the face
        /// and turns it to the direction.
        /// </summary>
        public FamilyInstance NewFamilyInstance(Reference reference, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            return NewFamilyInstance(location, symbol, StructuralType.NonStructural);
        }

        // As Revit, refuses a symbol that is not active.
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            if (!symbol.IsActive) throw new ArgumentException("The symbol is not active.");
            return new FamilyInstance(document, symbol, location);
        }

        // The elbow of the tray type, turned to face both connectors and joined to them. Right angles only.
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            XYZ facing1 = -connector1.CoordinateSystem.BasisZ;
            XYZ facing2 = -connector2.CoordinateSystem.BasisZ;
            DB.Electrical.CableTray tray = connector1.Owner as DB.Electrical.CableTray ?? connector2.Owner as DB.Electrical.CableTray;
            if (tray == null || Math.Abs(facing1.DotProduct(facing2)) > 1e-9)
            {
                throw new InvalidOperationException("The elbow fitting could not be inserted.");
            }
            FamilyInstance elbow = new FamilyInstance(document, tray.TrayType.Elbow, connector1.Origin);
            elbow.Orient(connector1.Origin, facing1, facing2);
            List<Connector> elbowConnectors = elbow.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
            elbowConnectors[0].ConnectTo(connector1);
            elbowConnectors[1].ConnectTo(connector2);
            return elbow;
        }
    }
}
