// Stand-in for Revit's API (RevitAPI.dll): geometry types with real vector math. Revit is not rebuilt here.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        // Revit's tolerance for IsZeroLength and IsAlmostEqualTo
        private const double Tolerance = 1e-9;

        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Add(XYZ source) => this + source;
        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public double DistanceTo(XYZ source) => (this - source).GetLength();
        public XYZ Normalize() => IsZeroLength() ? this : this * (1 / GetLength());
        public bool IsZeroLength() => GetLength() < Tolerance;
        public bool IsAlmostEqualTo(XYZ source) => DistanceTo(source) < Tolerance;

        public double AngleTo(XYZ source)
        {
            double cos = Normalize().DotProduct(source.Normalize());
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        public static XYZ operator +(XYZ left, XYZ right) => new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        public static XYZ operator -(XYZ left, XYZ right) => new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        public static XYZ operator -(XYZ source) => new XYZ(-source.X, -source.Y, -source.Z);
        public static XYZ operator *(double value, XYZ source) => new XYZ(value * source.X, value * source.Y, value * source.Z);
        public static XYZ operator *(XYZ source, double value) => value * source;

        public override string ToString() => string.Format("({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z);

        // Rotation about an axis through a point (Rodrigues' formula).
        internal XYZ Rotate(XYZ point, XYZ axis, double angle)
        {
            XYZ k = axis.Normalize();
            XYZ v = this - point;
            return point + Math.Cos(angle) * v + Math.Sin(angle) * k.CrossProduct(v) + (k.DotProduct(v) * (1 - Math.Cos(angle))) * k;
        }
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }
    }

    public class BoundingBoxUV
    {
        public UV Min { get; set; }
        public UV Max { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public class Transform
    {
        internal Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        internal XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }

        internal static Transform Identity(XYZ origin) => new Transform(origin, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        internal XYZ OfVector(XYZ vector) => vector.X * BasisX + vector.Y * BasisY + vector.Z * BasisZ;
        internal XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        internal Transform Rotate(XYZ point, XYZ axis, double angle)
        {
            return new Transform(Origin.Rotate(point, axis, angle), BasisX.Rotate(XYZ.Zero, axis, angle),
                BasisY.Rotate(XYZ.Zero, axis, angle), BasisZ.Rotate(XYZ.Zero, axis, angle));
        }
    }

    public abstract class GeometryObject
    {
    }

    // A planar face: origin + u * UDirection + v * VDirection over its UV box.
    public class Face : GeometryObject
    {
        private readonly XYZ origin;
        private readonly XYZ uDirection;
        private readonly XYZ vDirection;
        private readonly BoundingBoxUV box;

        public Face(XYZ origin, XYZ uDirection, XYZ vDirection, BoundingBoxUV box)
        {
            this.origin = origin;
            this.uDirection = uDirection;
            this.vDirection = vDirection;
            this.box = box;
        }

        public BoundingBoxUV GetBoundingBox() => box;
        public XYZ Evaluate(UV params2d) => origin + params2d.U * uDirection + params2d.V * vDirection;
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ end;

        private Line(XYZ start, XYZ end)
        {
            Origin = start;
            this.end = end;
        }

        public XYZ Origin { get; }
        public XYZ Direction => (end - Origin).Normalize();

        /// <summary>
        /// This stub accepts any two points. Revit throws when the endpoints are closer than its
        /// short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);

        /// <summary>
        /// Any index other than 0 gives the end point here. Revit accepts only 0 or 1 and throws
        /// for other indices.
        /// </summary>
        public override XYZ GetEndPoint(int index) => index == 0 ? Origin : end;
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
        }

        internal XYZ Normal { get; }
        internal XYZ Origin { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
    }

    public class SketchPlane
    {
        private SketchPlane(Plane plane)
        {
            Plane = plane;
        }

        internal Plane Plane { get; }

        /// <summary>
        /// The document is ignored and no element is created. In Revit this adds a sketch plane
        /// element to the document and must run inside an open transaction.
        /// </summary>
        public static SketchPlane Create(Document document, Plane plane) => new SketchPlane(plane);
    }

    public class Location
    {
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve)
        {
            Curve = curve;
        }

        public Curve Curve { get; }
    }
}
