using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace NorviNix
{
    /// <summary>A plan's slab: its sets through MakeSet, then area and path reinforcement, one set each.</summary>
    public static class Slabs
    {
        public static void Apply(Document doc, PlanSlab slab, ApplyResult res, List<RebarBarType> barTypes, List<RebarHookType> hookTypes,
            Func<Element, RebarSet, string, Rebar> makeSet)
        {
            Element host = doc.GetElement(slab.Uid);
            if (host == null) { res.Errors.Add(new ApplyError { Uid = slab.Uid, Msg = "El elemento ya no existe en el modelo." }); return; }
            RebarHostData hd = RebarHostData.GetRebarHostData(host);
            if (hd == null || !hd.IsValidHost())
            {
                res.Errors.Add(new ApplyError { Uid = slab.Uid, Msg = "El elemento no puede alojar armado (¿material de concreto?)." }); return;
            }

            // Regenerate: replace what this plugin made here before.
            var old = Extract.SeldezoRebars(host).Select(r => r.Id).ToList();
            if (old.Count > 0) { doc.Delete(old); res.Deleted += old.Count; }

            foreach (RebarSet s in slab.Sets.Concat(slab.All))
            {
                try { makeSet(host, s, slab.Tag); }
                catch (Exception e) { res.Errors.Add(new ApplyError { Uid = slab.Uid, Mark = s.Mark, Msg = e.Message }); }
            }

            if (slab.Area != null) Place(slab, res, "área", () => Area(doc, host, slab.Area, barTypes));
            foreach (PlanPath p in slab.Paths) Place(slab, res, "camino", () => Path(doc, host, p, barTypes));
        }

        static Element Area(Document doc, Element host, PlanArea a, List<RebarBarType> barTypes)
        {
            List<XYZ> pts = a.Pts.Select(NorviNix.Apply.Pt).ToList();
            IList<Curve> loop = pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Count])).ToList();
            ElementId type = new FilteredElementCollector(doc).OfClass(typeof(AreaReinforcementType)).FirstOrDefault()?.Id
                ?? AreaReinforcementType.CreateDefaultAreaReinforcementType(doc);
            AreaReinforcement ar = AreaReinforcement.Create(doc, host, loop, new XYZ(a.Dir[0], a.Dir[1], a.Dir[2]), type,
                Bar(doc, barTypes, a.Layers[0].Dia).Id, ElementId.InvalidElementId);
            // Only the plan's layers stay on, each with its bar type and spacing.
            foreach (string face in new[] { "top", "bottom" })
                for (int dir = 1; dir <= 2; dir++)
                {
                    AreaLayer l = a.Layers.FirstOrDefault(x => x.Face == face && x.Dir == dir);
                    Parameter P(string what) => ar.get_Parameter(Enum.Parse<BuiltInParameter>("REBAR_SYSTEM_" + what + face.ToUpperInvariant() + "_DIR_" + dir));
                    P("ACTIVE_").Set(l != null ? 1 : 0);
                    if (l == null) continue;
                    P("BAR_TYPE_").Set(Bar(doc, barTypes, l.Dia).Id);
                    P("SPACING_").Set(l.S / NorviNix.Apply.FT);
                }
            return ar;
        }

        static Element Path(Document doc, Element host, PlanPath p, List<RebarBarType> barTypes)
        {
            List<XYZ> pts = p.Pts.Select(NorviNix.Apply.Pt).ToList();
            IList<Curve> path = pts.Skip(1).Select((q, i) => (Curve)Line.CreateBound(pts[i], q)).ToList();
            ElementId type = new FilteredElementCollector(doc).OfClass(typeof(PathReinforcementType)).FirstOrDefault()?.Id
                ?? PathReinforcementType.CreateDefaultPathReinforcementType(doc);
            PathReinforcement pr = PathReinforcement.Create(doc, host, path, p.Flip, type, Bar(doc, barTypes, p.Dia).Id,
                ElementId.InvalidElementId, ElementId.InvalidElementId);
            pr.get_Parameter(BuiltInParameter.PATH_REIN_SPACING).Set(p.S / NorviNix.Apply.FT);
            pr.get_Parameter(BuiltInParameter.PATH_REIN_LENGTH_1).Set(p.L / NorviNix.Apply.FT);
            return pr;
        }

        /// <summary>Makes one area or path, marks it as ours and counts it; a failure is recorded under mark.</summary>
        static void Place(PlanSlab slab, ApplyResult res, string mark, Func<Element> make)
        {
            try
            {
                NorviNix.Apply.TrySet(make(), BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, Extract.Prefix + mark);
                res.Sets++;
            }
            catch (Exception e) { res.Errors.Add(new ApplyError { Uid = slab.Uid, Mark = mark, Msg = e.Message }); }
        }

        /// <summary>The bar type for a diameter, as MakeSet picks it: the nearest, or a new one when not exact.</summary>
        static RebarBarType Bar(Document doc, List<RebarBarType> barTypes, double dia)
        {
            RebarBarType bt = NorviNix.Apply.NearestBar(barTypes, dia, out bool exact);
            if (exact) return bt;
            RebarBarType dup = NorviNix.Apply.MakeBarType(doc, bt, dia);
            if (dup == null) return bt;
            barTypes.Add(dup);
            return dup;
        }
    }
}
