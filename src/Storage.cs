using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace NorviNix
{
    /// <summary>Keeps the plan's design on its element, in Extensible Storage.</summary>
    public static class Storage
    {
        static readonly Guid SchemaId = new Guid("5c0e7d9a-3f2b-4e61-9b8a-1d4f6a2c7e35");
        const string Field = "Diseno";

        public static void Write(Element e, string design)
        {
            Schema schema = Schema.Lookup(SchemaId);
            if (schema == null)
            {
                var b = new SchemaBuilder(SchemaId);
                b.SetSchemaName("DisenoArmado");
                b.AddSimpleField(Field, typeof(string));
                schema = b.Finish();
            }
            var entity = new Entity(schema);
            entity.Set(Field, design);
            e.SetEntity(entity);
        }
    }
}
