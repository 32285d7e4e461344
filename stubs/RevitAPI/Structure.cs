// Stand-in for Revit's rebar API (RevitAPI.dll), not Revit: only the members the add-in calls, with
// Revit's names and signatures, and plain rules in place of Revit's own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure;

public enum RebarStyle { Standard, StirrupTie }
public enum RebarTerminationOrientation { Left, Right }
public enum RebarFreeFormValidationResult { Success }

public class RebarBarType : ElementType
{
    public double BarNominalDiameter { get; set; }
    public double BarModelDiameter { get; set; }
    public double StandardBendDiameter { get; set; }
    public double StandardHookBendDiameter { get; set; }
    public double StirrupTieBendDiameter { get; set; }
    public static RebarBarType Create(Document doc) => doc.Add(new RebarBarType());
}

public class RebarHookType : ElementType
{
    public double HookAngle { get; private set; }
    public RebarStyle Style { get; set; }
    public static RebarHookType Create(Document doc, double angle, double multiplier) => doc.Add(new RebarHookType { HookAngle = angle });
}

public class RebarShape : Element
{
    // Told apart by style, segment count and the two hook types.
    internal string Key;
}

public class AreaReinforcementType : ElementType
{
    public static ElementId CreateDefaultAreaReinforcementType(Document aDoc) => aDoc.Add(new AreaReinforcementType()).Id;
}

public class PathReinforcementType : ElementType
{
    public static ElementId CreateDefaultPathReinforcementType(Document aDoc) => aDoc.Add(new PathReinforcementType()).Id;
}

public class BarTerminationsData
{
    public BarTerminationsData(Document document) { }
    public ElementId HookTypeIdAtStart { get; set; } = ElementId.InvalidElementId;
    public ElementId HookTypeIdAtEnd { get; set; } = ElementId.InvalidElementId;
    public RebarTerminationOrientation TerminationOrientationAtStart { get; set; }
    public RebarTerminationOrientation TerminationOrientationAtEnd { get; set; }
}

// Structural columns, framing, foundations, floors and walls host rebar; nothing else does.
public class RebarHostData
{
    static readonly BuiltInCategory[] Hosts = { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralFoundation, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Walls };
    Element host;

    public static RebarHostData GetRebarHostData(Element hostElement) =>
        Hosts.Any(c => hostElement.Category?.Id.Value == (long)c) ? new RebarHostData { host = hostElement } : null;

    public bool IsValidHost() => true;
    public IList<Rebar> GetRebarsInHost() => In<Rebar>();
    public IList<AreaReinforcement> GetAreaReinforcementsInHost() => In<AreaReinforcement>();
    public IList<PathReinforcement> GetPathReinforcementsInHost() => In<PathReinforcement>();
    List<T> In<T>() => host.Document.Elems.Values.Where(e => host.Id.Equals(e.HostId)).OfType<T>().ToList();

    // Adds reinforcement to the host's document, as Revit does only for a valid host.
    internal static T Place<T>(Element hostElement, T e) where T : Element
    {
        if (GetRebarHostData(hostElement) == null) throw new ArgumentException("The element cannot host reinforcement.");
        e.HostId = hostElement.Id;
        return hostElement.Document.Add(e);
    }
}

public class Rebar : Element
{
    internal ElementId ShapeId = ElementId.InvalidElementId;
    internal double BarLength;
    internal bool ShapeDriven = true;

    public int Quantity { get; internal set; } = 1;
    public double TotalLength => BarLength * Quantity;
    public ElementId GetShapeId() => ShapeId;
    public bool IsRebarShapeDriven() => ShapeDriven;
    public RebarShapeDrivenAccessor GetShapeDrivenAccessor() => new() { Bar = this };
    public void SetUnobscuredInView(View view, bool unobscured) { }

    static Rebar Make(Document doc, RebarBarType barType, Element host, IList<Curve> curves)
    {
        var bar = new Rebar { TypeId = barType.Id, Category = Category.GetCategory(doc, BuiltInCategory.OST_Rebar), BarLength = curves.Sum(c => c.Length) };
        bar.V[BuiltInParameter.NUMBER_PARTITION_PARAM] = "";
        return RebarHostData.Place(host, bar);
    }

    public static Rebar CreateFromCurves(Document doc, RebarStyle style, RebarBarType barType, Element host, XYZ norm, IList<Curve> curves,
        BarTerminationsData barTerminationsData, bool useExistingShapeIfPossible, bool createNewShape)
    {
        if (curves.Any(c => Math.Abs((c.B - c.A).Normalize().DotProduct(norm)) > 1e-6))
            throw new ArgumentException("The curves do not lie in a plane perpendicular to norm.");

        string key = style + " " + curves.Count + " " + barTerminationsData.HookTypeIdAtStart + " " + barTerminationsData.HookTypeIdAtEnd;
        var shapes = new FilteredElementCollector(doc).OfClass(typeof(RebarShape)).Cast<RebarShape>().ToList();
        RebarShape shape = useExistingShapeIfPossible ? shapes.FirstOrDefault(s => s.Key == key) : null;
        if (shape == null && createNewShape) shape = doc.Add(new RebarShape { Key = key, Name = "Shape " + (shapes.Count + 1) });
        if (shape == null) return null;

        Rebar bar = Make(doc, barType, host, curves);
        bar.ShapeId = shape.Id;
        // A bend needs room: a bar whose segment is shorter than its bend diameter can't be solved.
        double bend = style == RebarStyle.StirrupTie ? barType.StirrupTieBendDiameter : barType.StandardBendDiameter;
        if (curves.Count > 1 && curves.Any(c => c.Length < bend))
            doc.Failures.Add(new FailureMessageAccessor { Severity = FailureSeverity.Error, Ids = new List<ElementId> { bar.Id } });
        return bar;
    }

    // One bar a polyline, not shape driven.
    public static Rebar CreateFreeForm(Document doc, RebarBarType barType, Element host, IList<IList<Curve>> curves, out RebarFreeFormValidationResult error)
    {
        error = RebarFreeFormValidationResult.Success;
        Rebar bar = Make(doc, barType, host, curves[0]);
        bar.ShapeDriven = false;
        bar.Quantity = curves.Count;
        return bar;
    }
}

public class RebarShapeDrivenAccessor
{
    internal Rebar Bar;

    public void SetLayoutAsNumberWithSpacing(int numberOfBarPositions, double spacing, bool barsOnNormalSide, bool includeFirstBar, bool includeLastBar) =>
        Bar.Quantity = numberOfBarPositions - (includeFirstBar ? 0 : 1) - (includeLastBar ? 0 : 1);
}

public class AreaReinforcement : Element
{
    // All four layers start on, with the given bar type.
    public static AreaReinforcement Create(Document document, Element hostElement, IList<Curve> curveArray, XYZ majorDirection,
        ElementId areaReinforcementTypeId, ElementId rebarBarTypeId, ElementId rebarHookTypeId)
    {
        var area = new AreaReinforcement { TypeId = areaReinforcementTypeId };
        foreach (string layer in new[] { "TOP_DIR_1", "TOP_DIR_2", "BOTTOM_DIR_1", "BOTTOM_DIR_2" })
        {
            area.V[Enum.Parse<BuiltInParameter>("REBAR_SYSTEM_ACTIVE_" + layer)] = 1;
            area.V[Enum.Parse<BuiltInParameter>("REBAR_SYSTEM_BAR_TYPE_" + layer)] = rebarBarTypeId;
            area.V[Enum.Parse<BuiltInParameter>("REBAR_SYSTEM_SPACING_" + layer)] = 1.0;
        }
        return RebarHostData.Place(hostElement, area);
    }
}

public class PathReinforcement : Element
{
    public static PathReinforcement Create(Document document, Element hostElement, IList<Curve> curveArray, bool flip, ElementId pathReinforcementTypeId,
        ElementId rebarBarTypeId, ElementId startRebarHookTypeId, ElementId endRebarHookTypeId)
    {
        var path = new PathReinforcement { TypeId = pathReinforcementTypeId };
        path.V[BuiltInParameter.PATH_REIN_SPACING] = 1.0;
        path.V[BuiltInParameter.PATH_REIN_LENGTH_1] = 1.0;
        return RebarHostData.Place(hostElement, path);
    }
}
