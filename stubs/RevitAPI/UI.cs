// Stand-in for Revit's RevitAPIUI.dll and the rest of RevitAPI.dll, not Revit: only the members the
// add-in calls, with Revit's names and signatures. A model file has one line an element: "<uniqueId> <category>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// SharedParametersFilename is only checked for existence; unlike Revit, which reads the file's
    /// groups and definitions, this stub opens nothing and returns an empty DefinitionFile.
    /// </summary>
    public class Application
    {
        public string SharedParametersFilename { get; set; }
        public DefinitionFile OpenSharedParameterFile() => File.Exists(SharedParametersFilename) ? new DefinitionFile() : null;
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema
    {
        internal static readonly Dictionary<Guid, Schema> Registered = new();
        public Guid GUID { get; internal init; }
        public static Schema Lookup(Guid guid) => Registered.GetValueOrDefault(guid);
    }

    public class FieldBuilder { }

    public class SchemaBuilder
    {
        readonly Guid guid;
        public SchemaBuilder(Guid guid) { this.guid = guid; }
        /// <summary>
        /// The schema name is ignored here, whereas Revit keeps it on the finished Schema.
        /// </summary>
        public SchemaBuilder SetSchemaName(string schemaName) => this;
        /// <summary>
        /// The field is not recorded, so this stub's Schema has no fields, unlike Revit's.
        /// </summary>
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => new();
        public Schema Finish() => Schema.Registered[guid] = new Schema { GUID = guid };
    }

    public class Entity
    {
        internal readonly Dictionary<string, object> Values = new();
        public Entity(Schema schema) { Schema = schema; }
        public Schema Schema { get; }
        /// <summary>
        /// Any field name is stored here; Revit rejects a name its schema does not define.
        /// </summary>
        public void Set<FieldType>(string fieldName, FieldType value) => Values[fieldName] = value;
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }
    public enum ItemSelectionDialogResult { Confirmed, Canceled }
    public enum TaskDialogResult { Ok }
    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
    public class ExternalCommandData { public UIApplication Application { get; internal set; } }

    // The chosen path is a line of standard input; an empty line or the end of input cancels.
    public class FileOpenDialog
    {
        string path;
        public FileOpenDialog(string filter) { }
        public ItemSelectionDialogResult Show() => string.IsNullOrEmpty(path = Console.ReadLine()) ? ItemSelectionDialogResult.Canceled : ItemSelectionDialogResult.Confirmed;
        public ModelPath GetSelectedModelPath() => string.IsNullOrEmpty(path) ? null : new ModelPath { Path = path };
    }

    public class TaskDialog
    {
        /// <summary>
        /// Prints the title and instruction to standard output instead of showing a dialog.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction) { Console.WriteLine(title + "\n" + mainInstruction); return TaskDialogResult.Ok; }
    }

    public class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var doc = new Document { Application = Application };
            foreach (string[] w in File.ReadLines(fileName).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0))
                doc.Add(new Element { Category = Category.GetCategory(doc, Enum.Parse<BuiltInCategory>(w[1])) }, w[0]);
            return ActiveUIDocument = new UIDocument { Document = doc, ActiveView = doc.Add(new View3D()) };
        }
    }

    public class UIDocument
    {
        internal ICollection<ElementId> Shown;
        public Document Document { get; internal set; }
        public View ActiveView { get; internal set; }
        public Selection.Selection Selection { get; } = new();
        /// <summary>
        /// Only records the ids; Revit also zooms the active view to them.
        /// </summary>
        public void ShowElements(ICollection<ElementId> elementIds) { Shown = elementIds; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        ICollection<ElementId> ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => ids;
        public void SetElementIds(ICollection<ElementId> elementIds) { ids = elementIds; }
    }
}
