// Stand-in for Revit.exe, not Revit: the host's part only. It reads the add-in manifests beside it, loads
// the command as Revit does, opens the model given as its argument and runs the command until it is
// cancelled; then it prints the model's reinforcement and hosts, the selection and the zoom.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

public static class RevitHost
{
    public static void Main(string[] args)
    {
        string dir = AppContext.BaseDirectory;
        XElement addIn = Directory.GetFiles(dir, "*.addin").SelectMany(f => XDocument.Load(f).Root.Elements("AddIn"))
            .First(a => (string)a.Attribute("Type") == "Command");
        var command = (IExternalCommand)Assembly.LoadFrom(Path.Combine(dir, (string)addIn.Element("Assembly")))
            .CreateInstance((string)addIn.Element("FullClassName"));

        var app = new UIApplication(new Application());
        UIDocument uidoc = app.OpenAndActivateDocument(args[0]);
        Document doc = uidoc.Document;
        for (Result r = Result.Succeeded; r != Result.Cancelled;)
        {
            string message = "";
            r = command.Execute(new ExternalCommandData { Application = app }, ref message, new ElementSet());
            Console.WriteLine("Resultado: " + r + (r == Result.Failed ? " · " + message : ""));
        }

        string Uid(ElementId id) => doc.GetElement(id)?.UniqueId;
        string Show(object v) => v is Entity en ? string.Join(", ", en.Values.Values) : v is double d ? d.ToString("0.###")
            : v is ElementId id ? doc.GetElement(id)?.Name : v?.ToString().Replace("\n", " / ");
        Console.WriteLine("Modelo:");
        foreach (Element e in doc.Elems.Values)
        {
            string head = e is Rebar b ? "Varilla en " + Uid(b.HostId) + ": " + Show(b.TypeId) + ", forma " + (Show(b.ShapeId) ?? "libre") + ", " + b.Quantity + " u."
                : e is AreaReinforcement ? "Área en " + Uid(e.HostId) : e is PathReinforcement ? "Camino en " + Uid(e.HostId)
                : e.HostId == null && e.Category != null ? "Elemento " + e.UniqueId : null;
            if (head != null) Console.WriteLine("  " + head + " | " + string.Join(" | ", e.V.Select(kv => (kv.Value is Entity ? "diseño" : kv.Key) + ": " + Show(kv.Value))));
        }
        Console.WriteLine("Selección: " + string.Join(", ", uidoc.Selection.GetElementIds().Select(Uid)));
        Console.WriteLine("Zoom: " + string.Join(", ", (uidoc.Shown ?? new ElementId[0]).Select(Uid)));
    }
}
