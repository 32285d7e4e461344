using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace NorviNix
{
    /// <summary>The add-in's shared parameters on hosts and bars.</summary>
    public static class Params
    {
        // Not plain "Marca", which is Revit's own.
        public const string Marca = "Marca de armado", Seccion = "Sección de armado", Armado = "Armado", Estribos = "Estribos",
            Etiqueta = "Etiqueta de armado", Rotulo = "Rótulo de armado", Peso = "Peso de armado";

        static readonly BuiltInCategory[] Cats = { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFraming,
            BuiltInCategory.OST_StructuralFoundation, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Rebar };

        /// <summary>
        /// Creates and binds the parameters the model lacks, through a shared parameter file of our own in
        /// the temp folder; the user's file is put back. Returns warnings for the user.
        /// </summary>
        public static List<string> Ensure(Document doc)
        {
            var warnings = new List<string>();
            var made = new List<string>();
            Application app = doc.Application;
            string userFile = app.SharedParametersFilename;
            try
            {
                string file = Path.Combine(Path.GetTempPath(), "parametros-armado.txt");
                if (!File.Exists(file)) File.WriteAllText(file, "");
                app.SharedParametersFilename = file;
                DefinitionGroups groups = app.OpenSharedParameterFile().Groups;
                DefinitionGroup group = groups.get_Item("Armado") ?? groups.Create("Armado");
                var cats = new CategorySet();
                foreach (BuiltInCategory c in Cats) cats.Insert(Category.GetCategory(doc, c));

                foreach (string name in new[] { Marca, Seccion, Armado, Estribos, Etiqueta, Rotulo, Peso })
                {
                    Definition d = group.Definitions.get_Item(name)
                        ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(name, name == Peso ? SpecTypeId.Number : SpecTypeId.String.Text));
                    if (doc.ParameterBindings.Contains(d)) continue;
                    if (doc.ParameterBindings.Insert(d, new InstanceBinding(cats))) made.Add(name);
                    else warnings.Add("No se pudo crear el parámetro " + name + ".");
                }
            }
            catch (Exception e) { warnings.Add("No se pudieron crear los parámetros compartidos: " + e.Message); }
            finally { app.SharedParametersFilename = userFile; }

            if (made.Count > 0) warnings.Add("Se crearon los parámetros compartidos: " + string.Join(", ", made) + ".");
            return warnings;
        }

        /// <summary>Writes a text parameter; an absent or read-only one is skipped.</summary>
        public static void Set(Element e, string name, string value)
        {
            Parameter p = e.LookupParameter(name);
            if (p != null && !p.IsReadOnly) p.Set(value ?? "");
        }

        public static void SetNumber(Element e, string name, double value)
        {
            Parameter p = e.LookupParameter(name);
            if (p != null && !p.IsReadOnly) p.Set(value);
        }

        public static void SetEtiqueta(Element e, string value) { Set(e, Etiqueta, value); }
    }
}
