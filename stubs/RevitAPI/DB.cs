// Stand-in for Revit's RevitAPI.dll, not Revit: only the members the add-in calls, with Revit's names
// and signatures, and plain rules in place of Revit's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Revit")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Armado.Tests")]

namespace Autodesk.Revit.DB;

public enum BuiltInCategory { OST_StructuralColumns = -2001330, OST_StructuralFraming = -2001320, OST_StructuralFoundation = -2001300, OST_Floors = -2000032, OST_Walls = -2000011, OST_Rebar = -2009000, OST_GenericModel = -2000151 }

public enum BuiltInParameter
{
    ALL_MODEL_INSTANCE_COMMENTS, NUMBER_PARTITION_PARAM, PATH_REIN_SPACING, PATH_REIN_LENGTH_1,
    REBAR_SYSTEM_ACTIVE_TOP_DIR_1, REBAR_SYSTEM_ACTIVE_TOP_DIR_2, REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_1, REBAR_SYSTEM_ACTIVE_BOTTOM_DIR_2,
    REBAR_SYSTEM_BAR_TYPE_TOP_DIR_1, REBAR_SYSTEM_BAR_TYPE_TOP_DIR_2, REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_1, REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2,
    REBAR_SYSTEM_SPACING_TOP_DIR_1, REBAR_SYSTEM_SPACING_TOP_DIR_2, REBAR_SYSTEM_SPACING_BOTTOM_DIR_1, REBAR_SYSTEM_SPACING_BOTTOM_DIR_2,
}

public record ElementId(long Value) { public static readonly ElementId InvalidElementId = new(-1); }

public class Element
{
    // Parameter values (by BuiltInParameter or shared name) and entities (by schema Guid).
    internal Dictionary<object, object> V = new() { [BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS] = "" };
    internal ElementId TypeId = ElementId.InvalidElementId, HostId;
    public ElementId Id { get; internal set; }
    public string UniqueId { get; internal set; }
    public string Name { get; set; } = "";
    public Category Category { get; internal set; }
    public Document Document { get; internal set; }
    public ElementId GetTypeId() => TypeId;
    public Parameter get_Parameter(BuiltInParameter parameterId) => V.ContainsKey(parameterId) ? new Parameter(this, parameterId) : null;

    // A shared parameter is there only where the document binds its name to the element's category.
    public Parameter LookupParameter(string name) =>
        Category != null && Document.ParameterBindings.Map.TryGetValue(name, out Binding b) && ((InstanceBinding)b).Categories.Contains(Category)
            ? new Parameter(this, name) : null;

    public void SetEntity(Entity entity) => V[entity.Schema.GUID] = entity;
}

public class ElementType : Element
{
    public ElementType Duplicate(string name)
    {
        var copy = (ElementType)MemberwiseClone();
        copy.V = new(V);
        copy.Name = name;
        return Document.Add(copy);
    }
}

public class ElementSet { }
public class ModelPath { internal string Path; }
public static class ModelPathUtils { public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path; }

public class View : Element { }
public class View3D : View { }

public class Parameter
{
    readonly Element owner;
    readonly object key;
    internal Parameter(Element e, object k) { owner = e; key = k; }
    public bool IsReadOnly => false;
    public string AsString() => owner.V[key] as string;
    public bool Set(string value) => Put(value);
    public bool Set(double value) => Put(value);
    public bool Set(int value) => Put(value);
    public bool Set(ElementId value) => Put(value);
    bool Put(object v) { owner.V[key] = v; return true; }
}

public class Category
{
    public ElementId Id { get; private init; }
    public static Category GetCategory(Document document, BuiltInCategory categoryId) => new() { Id = new ElementId((long)categoryId) };
}

public class CategorySet
{
    readonly List<ElementId> ids = new();
    public bool Insert(Category item) { ids.Add(item.Id); return true; }
    public bool Contains(Category item) => ids.Contains(item.Id);
}

public abstract class Binding { }
public class InstanceBinding : Binding { public InstanceBinding(CategorySet categorySet) { Categories = categorySet; } public CategorySet Categories { get; } }

// Bindings by parameter name.
public class BindingMap
{
    internal Dictionary<string, Binding> Map = new();
    public bool Contains(Definition key) => Map.ContainsKey(key.Name);
    public bool Insert(Definition key, Binding item) => Map.TryAdd(key.Name, item);
}

public class ForgeTypeId { }
public static class SpecTypeId
{
    public static ForgeTypeId Number { get; } = new();
    public static class String { public static ForgeTypeId Text { get; } = new(); }
}

public class ExternalDefinitionCreationOptions
{
    internal string Name;
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; }
}

public abstract class Definition { public string Name { get; internal set; } }
public class ExternalDefinition : Definition { }
public class DefinitionFile { public DefinitionGroups Groups { get; } = new(); }
public class DefinitionGroup { public string Name { get; internal set; } public Definitions Definitions { get; } = new(); }

// The file's groups and definitions live while it is open; nothing is written to it.
public class DefinitionGroups
{
    readonly List<DefinitionGroup> all = new();
    public DefinitionGroup get_Item(string name) => all.Find(g => g.Name == name);
    public DefinitionGroup Create(string name) { all.Add(new DefinitionGroup { Name = name }); return all[^1]; }
}

public class Definitions
{
    readonly List<Definition> all = new();
    public Definition get_Item(string name) => all.Find(d => d.Name == name);
    public Definition Create(ExternalDefinitionCreationOptions option) { all.Add(new ExternalDefinition { Name = option.Name }); return all[^1]; }
}

public class Document
{
    internal Dictionary<long, Element> Elems = new();
    internal List<FailureMessageAccessor> Failures = new();
    long next = 1;
    public Application Application { get; internal set; }
    public BindingMap ParameterBindings { get; } = new();

    internal T Add<T>(T e, string uniqueId = null) where T : Element
    {
        (e.Id, e.UniqueId, e.Document) = (new ElementId(next++), uniqueId ?? Guid.NewGuid().ToString(), this);
        Elems[e.Id.Value] = e;
        return e;
    }

    public Element GetElement(ElementId id) => Elems.GetValueOrDefault(id.Value);
    public Element GetElement(string uniqueId) => Elems.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
    public ICollection<ElementId> Delete(ICollection<ElementId> elementIds) { foreach (ElementId i in elementIds) Elems.Remove(i.Value); return elementIds; }
}

public class FilteredElementCollector : IEnumerable<Element>
{
    IEnumerable<Element> items;
    public FilteredElementCollector(Document document) { items = document.Elems.Values.ToList(); }
    public FilteredElementCollector OfClass(Type type) { items = items.Where(type.IsInstanceOfType); return this; }
    public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
    public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
public enum FailureSeverity { None, Warning, Error }
public enum FailureProcessingResult { Continue, ProceedWithCommit }

public interface IFailuresPreprocessor { FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor); }

public class FailureHandlingOptions
{
    internal IFailuresPreprocessor Preprocessor;
    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
}

public class FailureMessageAccessor
{
    internal FailureSeverity Severity;
    internal ICollection<ElementId> Ids;
    public FailureSeverity GetSeverity() => Severity;
    public ICollection<ElementId> GetFailingElementIds() => Ids;
}

public class FailuresAccessor
{
    readonly Document doc;
    internal FailuresAccessor(Document d) { doc = d; }
    public Document GetDocument() => doc;
    public IList<FailureMessageAccessor> GetFailureMessages() => doc.Failures.ToList();
    public void DeleteWarning(FailureMessageAccessor failure) => doc.Failures.Remove(failure);
    public void DeleteElements(IList<ElementId> idsToDelete) => doc.Delete(idsToDelete);
}

// Start takes a snapshot of the elements, their values and the bindings; RollBack puts it back.
public class Transaction : IDisposable
{
    readonly Document doc;
    FailureHandlingOptions options = new();
    TransactionStatus status;
    Dictionary<long, (Element e, Dictionary<object, object> v)> snapshot;
    Dictionary<string, Binding> bindings;

    public Transaction(Document document, string name) { doc = document; }
    public FailureHandlingOptions GetFailureHandlingOptions() => options;
    public void SetFailureHandlingOptions(FailureHandlingOptions options) { this.options = options; }

    public TransactionStatus Start()
    {
        snapshot = doc.Elems.ToDictionary(k => k.Key, k => (k.Value, new Dictionary<object, object>(k.Value.V)));
        bindings = new(doc.ParameterBindings.Map);
        doc.Failures.Clear();
        return status = TransactionStatus.Started;
    }

    public TransactionStatus RollBack()
    {
        doc.Elems = snapshot.ToDictionary(k => k.Key, k => { k.Value.e.V = k.Value.v; return k.Value.e; });
        doc.ParameterBindings.Map = bindings;
        doc.Failures.Clear();
        return status = TransactionStatus.RolledBack;
    }

    // An error whose failing elements are still there after the preprocessor rolls everything back.
    public TransactionStatus Commit()
    {
        if (doc.Failures.Count > 0) options.Preprocessor?.PreprocessFailures(new FailuresAccessor(doc));
        if (doc.Failures.Any(f => f.Severity == FailureSeverity.Error && f.Ids.Any(i => doc.Elems.ContainsKey(i.Value))))
            return RollBack();
        doc.Failures.Clear();
        return status = TransactionStatus.Committed;
    }

    public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
}

public class XYZ
{
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public double GetLength() => Math.Sqrt(DotProduct(this));
    public XYZ Normalize() => GetLength() == 0 ? this : this * (1 / GetLength());
    public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
    public double DistanceTo(XYZ source) => (this - source).GetLength();
    public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;
    public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => a + b * -1;
    public static XYZ operator *(XYZ a, double k) => new(a.X * k, a.Y * k, a.Z * k);
}

public class Transform
{
    internal XYZ Origin;
    public static Transform CreateTranslation(XYZ vector) => new() { Origin = vector };
}

// Only straight curves are needed.
public abstract class Curve
{
    internal XYZ A, B;
    public double Length => A.DistanceTo(B);
    public Curve CreateTransformed(Transform transform) => Line.CreateBound(A + transform.Origin, B + transform.Origin);
}

public class Line : Curve
{
    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new() { A = endpoint1, B = endpoint2 };
}
