// Stand-in for Revit's RevitAPIUI.dll, not Revit: only the members the add-in calls, with Revit's names
// and signatures. A model is a text file, one element a line: "<uniqueId> <BuiltInCategory name>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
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
