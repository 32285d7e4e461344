/*
 * Drives Apply.Run against the stub model and checks its counts, warnings and the parameter values
 * it writes. Open writes model lines to a temporary file, opens it and keeps the document in the
 * static doc field. All and V then query that field, so Open must run first in each test. Run
 * parses a JSON plan into Plan and applies it, and applying the same plan again shows how earlier
 * sets are replaced.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using NorviNix;
using Xunit;

public class ApplyTests
{
    static Document doc;

    /// <summary>
    /// Each argument is one model line, "&lt;uniqueId&gt; &lt;category&gt;", where the category is
    /// a BuiltInCategory name.
    /// </summary>
    static UIApplication Open(params string[] model)
    {
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, model);
        var app = new UIApplication(new Application());
        doc = app.OpenAndActivateDocument(file).Document;
        return app;
    }

    /// <summary>
    /// Property names are matched case-insensitively, so the lowercase JSON keys bind whatever
    /// casing Plan's properties use.
    /// </summary>
    static ApplyResult Run(UIApplication app, string json) =>
        Apply.Run(app, JsonSerializer.Deserialize<Plan>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }));

    static T[] All<T>() => new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToArray();
    /// <summary>
    /// The key is an object so that both BuiltInParameter values and Params members can index the
    /// element's stored values.
    /// </summary>
    static object V(string uid, object key) => doc.GetElement(uid).V[key];

    /// <summary>
    /// One column with three sets (straight L1, bent K1, stirrup E1), a beam with one set and a
    /// foundation with one set: five sets and 4+3+20+3+5 = 35 bars.
    /// </summary>
    const string Frame = """
    {"columns":[
      {"uid":"col-1","tag":"C1","labels":{"seccion":"40x40","armado":"4Ø16","estribos":"E"},"design":"d1","sets":[
        {"mark":"L1","role":"long","dia":16,"n":4,"s":10,"normal":[1,0,0],"hooks":[90,0],"pts":[[5,5,0],[5,5,300]]},
        {"mark":"K1","role":"long","dia":16,"n":3,"s":10,"normal":[0,1,0],"pts":[[0,0,0],[0,0,100],[5,0,110],[5,0,200]]},
        {"mark":"E1","label":"Estribo","role":"stirrup","dia":10,"n":20,"s":15,"normal":[0,0,1],"hooks":[135,135],
         "pts":[[3,3,10],[37,3,10],[37,37,10],[3,37,10],[3,3,10]]}]},
      {"uid":"beam-1","tag":"V1","labels":{"seccion":"30x60","estribos":"E"},"sets":[
        {"mark":"L2","role":"long","dia":16,"n":3,"s":10,"normal":[0,1,0],"pts":[[0,5,5],[500,5,5]]}]}],
     "foundations":[{"uid":"fnd-1","tag":"Z1","labels":{"armado":"Ø12","estribos":"E"},"sets":[
        {"mark":"L3","role":"long","dia":12,"n":5,"s":15,"normal":[0,1,0],"hooks":[90,90],"pts":[[0,5,5],[150,5,5]]}]}]}
    """;

    [Fact]
    public void AppliesColumnsBeamsAndFoundationsAndReplacesThemOnReapply()
    {
        var app = Open("col-1 OST_StructuralColumns", "beam-1 OST_StructuralFraming", "fnd-1 OST_StructuralFoundation");
        ApplyResult res = Run(app, Frame);

        Assert.True(res.Ok);
        Assert.Equal((35, 5, 0), (res.Created, res.Sets, res.Deleted));
        // The empty model had no bar types, so the warning names the ones made for the 10, 12 and
        // 16 mm diameters and a 135° stirrup type.
        Assert.Contains(res.Warnings, w => w.StartsWith("El modelo no tenía tipos de armado") && w.Contains("Seldezo Ø10 mm, Seldezo Ø12 mm, Seldezo Ø16 mm") && w.Contains("estribo 135°"));
        Assert.Contains(res.Warnings, w => w.StartsWith("Se crearon los parámetros compartidos"));
        Assert.Contains(res.Warnings, w => w.StartsWith("Ninguna forma del modelo coincidía") && w.Contains("E1 → "));
        // Four of the five sets get a new shape; K1, with its bend, is placed as a free form and
        // is the only bar not driven by a shape.
        Assert.Equal(4, res.Shapes.Values.Count(s => s.EndsWith("(nueva)")));
        Rebar k1 = All<Rebar>().Single(b => !b.IsRebarShapeDriven());
        Assert.Equal((3, "libre (con doblez)"), (k1.Quantity, res.Shapes["K1"]));

        Rebar e1 = All<Rebar>().Single(b => (string)b.V[BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS] == "Seldezo · E1");
        Assert.Equal((20, "C1", "Estribo", "Estribo"), (e1.Quantity, e1.V[BuiltInParameter.NUMBER_PARTITION_PARAM], e1.V[Params.Rotulo], e1.V[Params.Etiqueta]));
        // Weight is length in feet times 0.3048, giving metres, times 0.0061654·d² kg/m with d =
        // 10 mm, rounded to two decimals.
        Assert.Equal(Math.Round(e1.TotalLength * 0.3048 * 0.0061654 * 100, 2), e1.V[Params.Peso]);
        // The bend diameter is 40 mm, four times the 10 mm bar, converted to feet.
        Assert.Equal(40 / 304.8, ((RebarBarType)doc.GetElement(e1.GetTypeId())).StirrupTieBendDiameter, 9);
        // The column label joins its tag and its seccion, armado and estribos labels with
        // newlines. The beam label is written as "V1 (30x60)", and the foundation label keeps only
        // Ø12.
        Assert.Equal(("C1", "C1\n40x40\n4Ø16\nE"), (V("col-1", Params.Marca), V("col-1", Params.Etiqueta)));
        Assert.Equal(("V1 (30x60)", "Z1\nØ12"), (V("beam-1", Params.Etiqueta), V("fnd-1", Params.Etiqueta)));
        // The plan's design id lands as the only value of the one extensible storage entity on the
        // column.
        Assert.Equal("d1", doc.GetElement("col-1").V.Values.OfType<Entity>().Single().Values.Values.Single());

        // Reapplying deletes the five sets from the first run, so five rebar remain, and the
        // shapes and parameters now exist, so no new ones or warnings appear.
        ApplyResult again = Run(app, Frame);
        Assert.Equal((35, 5, 5), (again.Created, again.Deleted, All<Rebar>().Length));
        Assert.DoesNotContain(again.Shapes.Values, s => s.EndsWith("(nueva)"));
        Assert.DoesNotContain(again.Warnings, w => w.StartsWith("Se crearon") || w.StartsWith("Ninguna forma"));
    }

    [Fact]
    public void RecordsEachFailureAndKeepsTheRest()
    {
        var app = Open("col-1 OST_StructuralColumns", "gen-1 OST_GenericModel");
        // "gone" is not in the model, and gen-1 is a generic model. B1's normal runs along its own
        // bar from z 0 to 300, and E1 is a 3 by 3 loop. Only L1 is left to succeed.
        ApplyResult res = Run(app, """
        {"columns":[{"uid":"gone"},{"uid":"gen-1"},{"uid":"col-1","tag":"C1","sets":[
          {"mark":"B1","role":"long","dia":16,"n":2,"s":10,"normal":[0,0,1],"pts":[[5,5,0],[5,5,300]]},
          {"mark":"L1","role":"long","dia":16,"n":2,"s":10,"normal":[1,0,0],"pts":[[5,5,0],[5,5,300]]},
          {"mark":"E1","role":"stirrup","dia":10,"n":5,"s":10,"normal":[0,0,1],"pts":[[0,0,10],[3,0,10],[3,3,10],[0,3,10],[0,0,10]]}]}]}
        """);

        Assert.False(res.Ok);
        Assert.Equal((2, 1, 2), (res.Created, res.Sets, All<Rebar>().Single().Quantity));
        // The shape failure carries no uid; its message instead names the tag, the mark and the
        // host's element id.
        Assert.Equal(new[] { "gone", "gen-1", "col-1", null }, res.Errors.Select(e => e.Uid));
        Assert.Equal("El elemento ya no existe en el modelo.", res.Errors[0].Msg);
        Assert.StartsWith("El elemento no puede alojar armado", res.Errors[1].Msg);
        Assert.Equal("B1", res.Errors[2].Mark);
        Assert.Matches("^Revit no pudo resolver la forma.* C1 · E1 \\(" + doc.GetElement("col-1").Id.Value + "\\)$", res.Errors[3].Msg);
    }

    [Fact]
    public void AppliesASlabWithItsSetsAreaAndPath()
    {
        // Sets S1 and A1 give 5 + 5 = 10 bars. The area and the path bring the set count to four,
        // and a rerun deletes all four.
        const string slab = """
        {"slabs":[{"uid":"slab-1","tag":"L1",
          "sets":[{"mark":"S1","role":"long","dia":12,"n":5,"s":20,"normal":[0,1,0],"pts":[[0,0,10],[400,0,10]]}],
          "all":[{"mark":"A1","role":"long","dia":12,"n":5,"s":20,"normal":[1,0,0],"pts":[[0,0,10],[0,400,10]]}],
          "area":{"pts":[[0,0,0],[400,0,0],[400,400,0],[0,400,0]],"dir":[1,0,0],
                  "layers":[{"face":"top","dir":1,"dia":12,"s":20},{"face":"bottom","dir":2,"dia":10,"s":25}]},
          "paths":[{"pts":[[0,0,0],[400,0,0]],"dia":8,"s":15,"l":120}]}]}
        """;
        var app = Open("slab-1 OST_Floors");
        ApplyResult res = Run(app, slab);

        Assert.True(res.Ok);
        Assert.Equal((10, 4), (res.Created, res.Sets));
        var area = All<AreaReinforcement>().Single().V;
        // Only top direction 1 and bottom direction 2 are active, matching the two face/dir pairs
        // given in layers.
        Assert.Equal(new object[] { 1, 0, 0, 1 }, new[] { "TOP_DIR_1", "TOP_DIR_2", "BOTTOM_DIR_1", "BOTTOM_DIR_2" }.Select(l => area[Enum.Parse<BuiltInParameter>("REBAR_SYSTEM_ACTIVE_" + l)]));
        Assert.Equal(10 / 304.8, ((RebarBarType)doc.GetElement((ElementId)area[BuiltInParameter.REBAR_SYSTEM_BAR_TYPE_BOTTOM_DIR_2])).BarNominalDiameter, 9);
        // Centimetre values from the plan are stored in feet, 25 / 30.48, as are the path's 15 cm
        // spacing and 120 cm length.
        Assert.Equal(25 / 30.48, area[BuiltInParameter.REBAR_SYSTEM_SPACING_BOTTOM_DIR_2]);
        var path = All<PathReinforcement>().Single().V;
        Assert.Equal((15 / 30.48, 120 / 30.48), (path[BuiltInParameter.PATH_REIN_SPACING], path[BuiltInParameter.PATH_REIN_LENGTH_1]));

        Assert.Equal(4, Run(app, slab).Deleted);
    }
}
