using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace NorviNix
{
    /// <summary>
    /// Builds a Plan into native Revit rebar. Plan lengths are in cm and go to feet as cm / 30.48.
    /// </summary>
    public static class Apply
    {
        internal const double FT = 30.48;

        public static ApplyResult Run(UIApplication app, Plan plan)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            if (uidoc == null) throw new InvalidOperationException("No hay un modelo abierto en Revit.");
            Document doc = uidoc.Document;
            var res = new ApplyResult();

            var barTypes = new FilteredElementCollector(doc).OfClass(typeof(RebarBarType)).Cast<RebarBarType>().ToList();
            var hookTypes = new FilteredElementCollector(doc).OfClass(typeof(RebarHookType)).Cast<RebarHookType>().ToList();
            View3D view3d = uidoc.ActiveView as View3D;
            var missingHooks = new HashSet<string>();
            var approxBars = new HashSet<string>();
            var newBars = new HashSet<string>();
            var newShapes = new HashSet<string>();
            // Snapshot of the shape ids taken before anything is created. A shape a bar ends up
            // using that is not in this set was made during this run, and is reported as new.
            var oldShapes = new HashSet<long>(new FilteredElementCollector(doc).OfClass(typeof(RebarShape)).ToElementIds().Select(i => i.Value));

            using (Transaction tx = new Transaction(doc, "Plinto · armado"))
            {
                tx.Start();
                FailureHandlingOptions fho = tx.GetFailureHandlingOptions();
                var quiet = new QuietWarnings();
                // The preprocessor is attached before the first change, so the failures from every
                // bar created below go through it.
                fho.SetFailuresPreprocessor(quiet);
                tx.SetFailureHandlingOptions(fho);

                // The shared parameters must exist before the Params.Set calls on hosts and bars
                // further down.
                res.Warnings.AddRange(Params.Ensure(doc));

                // The lists are filled in place, so MakeSet and Slabs.Apply see the types created
                // here.
                if (barTypes.Count == 0 || hookTypes.Count == 0)
                {
                    List<string> made = EnsureRebarTypes(doc, plan, barTypes, hookTypes);
                    if (made.Count > 0) res.Warnings.Add("El modelo no tenía tipos de armado; se crearon: " + string.Join(", ", made) + ".");
                    // Without a single bar type, NearestBar's First() would throw for every set,
                    // so the whole transaction is rolled back instead.
                    if (barTypes.Count == 0) { res.Errors.Add(new ApplyError { Msg = "No se pudieron crear tipos de varilla." }); tx.RollBack(); return res; }
                }

                foreach (PlanColumn c in plan.Columns.Concat(plan.Foundations ?? new List<PlanColumn>()))
                {
                    Element host = doc.GetElement(c.Uid);
                    if (host == null) { res.Errors.Add(new ApplyError { Uid = c.Uid, Msg = "El elemento ya no existe en el modelo." }); continue; }
                    RebarHostData hd = RebarHostData.GetRebarHostData(host);
                    if (hd == null || !hd.IsValidHost())
                    {
                        res.Errors.Add(new ApplyError { Uid = c.Uid, Msg = "El elemento no puede alojar armado (¿material de concreto?)." }); continue;
                    }

                    // Regenerate: replace what this plugin made here before.
                    var old = Extract.SeldezoRebars(host).Select(r => r.Id).ToList();
                    // The old bars are deleted before the new ones are made, so the bars created
                    // in this pass are never picked up as old ones.
                    if (old.Count > 0) { doc.Delete(old); res.Deleted += old.Count; }

                    foreach (RebarSet s in c.Sets)
                    {
                        // A failing set is recorded with its mark and the next set still runs. The
                        // host keeps whatever sets succeeded.
                        try { MakeSet(host, s, c.Tag); }
                        catch (Exception e) { res.Errors.Add(new ApplyError { Uid = c.Uid, Mark = s.Mark, Msg = e.Message }); }
                    }

                    if (c.Labels != null)
                    {
                        // When Marca is null, the column's tag is used, the same fallback
                        // EtiquetaDe applies.
                        Params.Set(host, Params.Marca, c.Labels.Marca ?? c.Tag);
                        Params.Set(host, Params.Seccion, c.Labels.Seccion);
                        Params.Set(host, Params.Armado, c.Labels.Armado);
                        Params.Set(host, Params.Estribos, c.Labels.Estribos);
                        Params.SetEtiqueta(host, EtiquetaDe(host, c.Labels, c.Tag));
                    }

                    if (!string.IsNullOrEmpty(c.Design))
                    {
                        try { Storage.Write(host, c.Design); }
                        catch (Exception e) { res.Warnings.Add("No se guardó el armado en el elemento: " + e.Message); }
                    }
                }

                foreach (PlanSlab sl in plan.Slabs ?? new List<PlanSlab>())
                    Slabs.Apply(doc, sl, res, barTypes, hookTypes, (host, s, tag) => MakeSet(host, s, tag));

                // When the commit fails, nothing reached the model, so the counters are reset to
                // avoid reporting bars that do not exist.
                if (tx.Commit() != TransactionStatus.Committed)
                {
                    res.Errors.Add(new ApplyError { Msg = "Revit deshizo la operación (un error impidió guardar los cambios)." });
                    res.Created = res.Deleted = res.Sets = 0;
                }
                else if (quiet.Removed.Count > 0)
                {
                    // One bad shape used to void the whole job. Instead we just took out the
                    // offending pieces here — the rest of the sets are real now.
                    res.Created -= quiet.RemovedBars;
                    // The counters were incremented in MakeSet for bars that the failure handling
                    // later took out, so they are reduced here to match the committed model.
                    res.Sets -= quiet.Removed.Count;
                    foreach (string m in quiet.Removed)
                        res.Errors.Add(new ApplyError { Msg = "Revit no pudo resolver la forma y se quitó ese juego (lo demás sí se armó) · " + m });
                }

                // Un juego de varillas en el elemento: tipo, ganchos, forma, distribución y parámetros.
                Rebar MakeSet(Element host, RebarSet s, string tag)
                {
                    // exact means within 0.6 mm. For example, a 12.7 mm request whose nearest type
                    // is 12 mm misses by 0.7 mm, so a "Seldezo Ø12.7 mm" type is made. Adding it
                    // to barTypes lets later sets with the same diameter match it exactly.
                    RebarBarType bt = NearestBar(barTypes, s.Dia, out bool exact);
                    if (!exact)
                    {
                        RebarBarType dup = MakeBarType(doc, bt, s.Dia);
                        if (dup != null)
                        {
                            barTypes.Add(dup);
                            bt = dup;
                            newBars.Add(dup.Name);
                        }
                        else approxBars.Add(s.Dia.ToString("0.#") + " mm → " + bt.Name);
                    }

                    // A missing Hooks array or a missing entry gives 0, which Hook treats as a
                    // straight end.
                    RebarHookType hookStart = Hook(hookTypes, s.Hooks?.ElementAtOrDefault(0) ?? 0, s.Role, missingHooks);
                    RebarHookType hookEnd = Hook(hookTypes, s.Hooks?.ElementAtOrDefault(1) ?? 0, s.Role, missingHooks);

                    var curves = new List<Curve>();
                    List<XYZ> pts = Simplify(s.Pts.Select(q => Pt(q)).ToList());
                    for (int k = 0; k + 1 < pts.Count; k++)
                        curves.Add(Line.CreateBound(pts[k], pts[k + 1]));

                    RebarStyle style = s.Role == "long" ? RebarStyle.Standard : RebarStyle.StirrupTie;
                    XYZ normal = new XYZ(s.Normal[0], s.Normal[1], s.Normal[2]).Normalize();
                    Rebar bar = null;

                    // Cranked longitudinal bars try free-form first. Copies are passed only when
                    // both N > 1 and S > 0; otherwise a single bar is made.
                    if (s.Role == "long" && Cranked(pts))
                    {
                        bar = FreeForm(doc, bt, host, curves, normal, s.N > 1 && s.S > 0 ? s.N : 1, s.S / FT);
                        if (bar != null && !res.Shapes.ContainsKey(s.Mark))
                            res.Shapes[s.Mark] = "libre (con doblez)";
                    }

                    if (bar == null)
                    {
                        // First an existing shape of the model; only then a new one.
                        foreach (bool createNew in new[] { false, true })
                        {
                            try
                            {
                                var term = new BarTerminationsData(doc);
                                if (hookStart != null) term.HookTypeIdAtStart = hookStart.Id;
                                if (hookEnd != null) term.HookTypeIdAtEnd = hookEnd.Id;
                                term.TerminationOrientationAtStart = Right(s.Orient, 0) ? RebarTerminationOrientation.Right : RebarTerminationOrientation.Left;
                                term.TerminationOrientationAtEnd = Right(s.Orient, 1) ? RebarTerminationOrientation.Right : RebarTerminationOrientation.Left;
                                bar = Rebar.CreateFromCurves(doc, style, bt, host, normal, curves, term, true, createNew);
                            }
                            catch (Exception) when (!createNew)
                            {
                                bar = null;
                            }

                            if (bar != null)
                            {
                                var shape = doc.GetElement(bar.GetShapeId()) as RebarShape;
                                string shapeName = shape?.Name ?? "?";
                                // The shape is new only if it was absent from the snapshot taken
                                // before the transaction.
                                if (shape != null && !oldShapes.Contains(shape.Id.Value))
                                {
                                    shapeName += " (nueva)";
                                    newShapes.Add(s.Mark + " → " + shape.Name);
                                }
                                // Only the first bar of a mark sets its shape name, so later hosts
                                // with the same mark do not overwrite it.
                                if (!res.Shapes.ContainsKey(s.Mark)) res.Shapes[s.Mark] = shapeName;
                                break;
                            }
                        }
                    }

                    if (bar == null) throw new InvalidOperationException("Revit no aceptó la forma.");

                    // Each bar id is mapped to a readable tag, mark and host id. The failure
                    // handler can then name the set it removed.
                    quiet.Who[bar.Id.Value] = tag + " · " + s.Mark + " (" + host.Id.Value + ")";
                    // Spacing is applied only to shape-driven bars. Free-form bars already carry
                    // their copies from FreeForm.
                    if (s.N > 1 && s.S > 0 && bar.IsRebarShapeDriven())
                        bar.GetShapeDrivenAccessor().SetLayoutAsNumberWithSpacing(s.N, s.S / FT, true, true, true);

                    TrySet(bar, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Seldezo · " + s.Mark);
                    TrySet(bar, BuiltInParameter.NUMBER_PARTITION_PARAM, tag);
                    Params.Set(bar, Params.Rotulo, s.Label ?? s.Mark);
                    Params.SetEtiqueta(bar, s.Label ?? s.Mark);
                    // Peso en kg: longitud total en m por 0.0061654·d² kg/m (d en mm).
                    try { Params.SetNumber(bar, Params.Peso, Math.Round(bar.TotalLength * 0.3048 * 0.0061654 * s.Dia * s.Dia, 2)); }
                    catch { }
                    if (view3d != null)
                    {
                        try { bar.SetUnobscuredInView(view3d, true); }
                        catch { }
                    }

                    // A set without a layout (N of 0 or 1, or no spacing) counts as one bar.
                    res.Created += s.N > 1 && s.S > 0 ? s.N : 1;
                    res.Sets++;
                    return bar;
                }
            }

            foreach (string m in missingHooks)
                res.Warnings.Add("No hay tipo de gancho de " + m + ": la varilla quedó sin gancho. Carga uno en Tipos de gancho.");
            if (newShapes.Count > 0)
                res.Warnings.Add("Ninguna forma del modelo coincidía; se crearon formas nuevas: "
                    + string.Join(", ", newShapes) + ". Carga las formas estándar (M_00, M_T1…) para usar las de tu plantilla.");
            if (approxBars.Count > 0)
                res.Warnings.Add("Diámetros aproximados al tipo más cercano: " + string.Join(", ", approxBars));
            if (newBars.Count > 0)
                res.Warnings.Add("Tipos de varilla creados para la varilla del país: " + string.Join(", ", newBars));

            res.Ok = res.Errors.Count == 0;
            return res;
        }

        /// <summary>
        /// La etiqueta del elemento. En vigas, la marca con la sección entre paréntesis; en lo
        /// demás, marca, sección, armado y estribos en líneas (sin estribos en cimentaciones).
        /// </summary>
        public static string EtiquetaDe(Element host, ElemLabels l, string tag)
        {
            // With no host or category the value is 0, which matches neither category, so the
            // multi-line form is used.
            long cat = host?.Category?.Id.Value ?? 0L;
            string m = l.Marca ?? tag;
            if (cat == (long)BuiltInCategory.OST_StructuralFraming)
                return string.IsNullOrEmpty(l.Seccion) ? m : m + " (" + l.Seccion + ")";
            var partes = new[] { m, l.Seccion, l.Armado, cat == (long)BuiltInCategory.OST_StructuralFoundation ? null : l.Estribos }
                .Where(x => !string.IsNullOrWhiteSpace(x));
            return string.Join("\n", partes);
        }

        internal static XYZ Pt(double[] p) { return new XYZ(p[0] / FT, p[1] / FT, p[2] / FT); }
        static bool Right(string[] o, int i) { return o != null && i < o.Length && o[i] == "right"; }

        /// <summary>
        /// El tipo de varilla de diámetro más cercano al pedido. exact indica si la
        /// diferencia es menor de 0.6 mm.
        /// </summary>
        internal static RebarBarType NearestBar(List<RebarBarType> types, double diaMm, out bool exact)
        {
            // Revit stores diameters in feet; 304.8 mm per foot.
            double target = diaMm / 304.8;
            RebarBarType best = types.OrderBy(t => Math.Abs(t.BarNominalDiameter - target)).First();
            // The difference is turned back into mm before the 0.6 mm test. For example, 16 mm
            // against a 15.9 mm type passes.
            exact = Math.Abs(best.BarNominalDiameter - target) * 304.8 < 0.6;
            return best;
        }

        /// <summary>
        /// Crea en el documento lo que falta para poner una barra: si no hay tipos de varilla,
        /// uno por cada diámetro que pide el plan; y ganchos estándar y de estribo a 90/135/180°.
        /// Los que ya existan se respetan (no se duplican). Devuelve los nombres creados, para informar.
        /// </summary>
        static List<string> EnsureRebarTypes(Document doc, Plan plan, List<RebarBarType> barTypes, List<RebarHookType> hookTypes)
        {
            var made = new List<string>();

            // Un tipo de varilla por cada diámetro del plan.
            if (barTypes.Count == 0)
            {
                // Diameters are rounded to 0.1 mm before Distinct, so 12.04 and 12.0 share one
                // type. Columns, foundations, slab sets, area layers and paths all contribute.
                foreach (double d in plan.Columns.Concat(plan.Foundations ?? new List<PlanColumn>()).SelectMany(c => c.Sets)
                             .Select(x => Math.Round(x.Dia, 1))
                             .Concat((plan.Slabs ?? new List<PlanSlab>()).SelectMany(sl => sl.Sets.Concat(sl.All)).Select(x => Math.Round(x.Dia, 1)))
                             .Concat((plan.Slabs ?? new List<PlanSlab>()).Where(sl => sl.Area != null).SelectMany(sl => sl.Area.Layers).Select(l => Math.Round(l.Dia, 1)))
                             .Concat((plan.Slabs ?? new List<PlanSlab>()).SelectMany(sl => sl.Paths).Select(pp => Math.Round(pp.Dia, 1))).Distinct().OrderBy(x => x))
                {
                    try
                    {
                        RebarBarType bnew = RebarBarType.Create(doc);
                        string name = "Seldezo Ø" + d.ToString("0.#") + " mm";
                        // Renaming can fail when the name is taken. The type is still kept under
                        // Revit's default name.
                        try { bnew.Name = name; } catch { }
                        // Only the nominal diameter is set unguarded. A failure here drops this
                        // diameter entirely, while the bend diameters are optional.
                        bnew.BarNominalDiameter = d / 304.8;
                        try { bnew.BarModelDiameter = d / 304.8; } catch { }
                        // Bend diameters are set to 6d for standard bends and hooks, and 4d for
                        // stirrups. For 12 mm that is 72 mm and 48 mm.
                        try { bnew.StandardBendDiameter = 6.0 * d / 304.8; } catch { }
                        try { bnew.StandardHookBendDiameter = 6.0 * d / 304.8; } catch { }
                        try { bnew.StirrupTieBendDiameter = 4.0 * d / 304.8; } catch { }
                        barTypes.Add(bnew);
                        made.Add(name);
                    }
                    catch { /* couldn't create that one */ }
                }
            }

            // Ganchos estándar y de estribo.
            foreach ((int deg, RebarStyle style, double extraD) in new[] {
                (90, RebarStyle.Standard, 12.0), (135, RebarStyle.Standard, 6.0), (180, RebarStyle.Standard, 4.0),
                (90, RebarStyle.StirrupTie, 6.0), (135, RebarStyle.StirrupTie, 6.0), (180, RebarStyle.StirrupTie, 4.0)})
            {
                double rad = deg * Math.PI / 180.0;
                // 0.02 rad is about 1.1°. A hook type of the same angle and style already present
                // is kept, not duplicated.
                if (hookTypes.Any(h => Math.Abs(h.HookAngle - rad) < 0.02 && h.Style == style)) continue;
                try
                {
                    // extraD is passed as the hook's extension multiplier, so the 90° standard
                    // hook gets 12.
                    RebarHookType h = RebarHookType.Create(doc, rad, extraD);
                    h.Style = style;
                    string name = "Seldezo " + (style == RebarStyle.StirrupTie ? "estribo" : "estándar") + " " + deg + "°";
                    try { h.Name = name; } catch { }
                    hookTypes.Add(h);
                    made.Add(name);
                }
                catch { }
            }
            return made;
        }

        /// <summary>
        /// Tipo nuevo de varilla para un diámetro que el proyecto no tiene, duplicando el
        /// más cercano y escalando sus dobleces a la proporción de diámetros.
        /// Si ya existe uno con ese nombre, se reutiliza. null si Revit no lo deja crear.
        /// </summary>
        internal static RebarBarType MakeBarType(Document doc, RebarBarType from, double diaMm)
        {
            try
            {
                string name = "Seldezo Ø" + diaMm.ToString("0.#") + " mm";
                RebarBarType exists = new FilteredElementCollector(doc).OfClass(typeof(RebarBarType)).Cast<RebarBarType>()
                    .FirstOrDefault(x => x.Name == name);
                // Reusing a type by name stops a second run, or a second set, from trying to
                // duplicate onto a name that is already taken.
                if (exists != null) return exists;

                var dup = from.Duplicate(name) as RebarBarType;
                if (dup == null) return null;
                // Ratio of the new diameter to the source one. For example, 14 mm from a 12 mm
                // type gives about 1.167, applied to every bend diameter.
                double scale = diaMm / 304.8 / from.BarNominalDiameter;
                dup.BarNominalDiameter = diaMm / 304.8;
                try { dup.BarModelDiameter = from.BarModelDiameter * scale; } catch { }
                try { dup.StandardBendDiameter = from.StandardBendDiameter * scale; } catch { }
                try { dup.StandardHookBendDiameter = from.StandardHookBendDiameter * scale; } catch { }
                try { dup.StirrupTieBendDiameter = from.StirrupTieBendDiameter * scale; } catch { }
                return dup;
            }
            catch { return null; }
        }

        /// <summary>
        /// The hook type with the requested angle and the style of the bar's role ("long" is
        /// standard, anything else stirrup/tie). null (straight) for no hook or when none fits;
        /// the latter is recorded as missing.
        /// </summary>
        static RebarHookType Hook(List<RebarHookType> types, int deg, string role, HashSet<string> missing)
        {
            // A requested angle of 0 or less means no hook. It is not recorded as missing.
            if (deg <= 0) return null;
            double rad = deg * Math.PI / 180.0;
            RebarStyle want = role == "long" ? RebarStyle.Standard : RebarStyle.StirrupTie;
            RebarHookType exact = types.Where(h => Math.Abs(h.HookAngle - rad) < 0.02)
                .FirstOrDefault(h => h.Style == want);
            // Si el tipo del estilo correcto no existe, NO se cambia el estilo: doblar
            // una varilla normal como estribo cambia su forma y rompe el despiece. Se
            // avisa, se deja recto, y se carga el tipo de gancho desde Tipos de gancho.
            if (exact == null) missing.Add(deg + "° (" + (want == RebarStyle.StirrupTie ? "estribo/grapa" : "estándar") + ")");
            return exact;
        }

        internal static void TrySet(Element e, BuiltInParameter bip, string v)
        {
            try
            {
                Parameter p = e.get_Parameter(bip);
                // A null value is written as an empty string. Read-only or absent parameters are
                // skipped.
                if (p != null && !p.IsReadOnly) p.Set(v ?? "");
            }
            catch { }
        }

        // ── Free-form rebar for cranked bars ──────────────────────────────────────────
        // A cranked bar is created free-form through whichever CreateFreeForm overload the
        // API offers, found by reflection. null means none worked, and the caller then
        // goes through the shape-driven path.

        /// <summary>True when an oblique segment sits between two axis-aligned ones.</summary>
        static bool Cranked(List<XYZ> p)
        {
            bool Axis(XYZ d)
            {
                d = d.Normalize();
                return Math.Abs(d.X) > 0.999 || Math.Abs(d.Y) > 0.999 || Math.Abs(d.Z) > 0.999;
            }
            // A crank needs at least three segments: axis-aligned, oblique, axis-aligned.
            if (p.Count < 4) return false;
            for (int i = 1; i + 2 < p.Count; i++)
                if (!Axis(p[i + 1] - p[i]) && Axis(p[i] - p[i - 1]) && Axis(p[i + 2] - p[i + 1])) return true;
            return false;
        }

        /// <summary>A free-form Rebar from a polyline (ft). Bars 2..n sit one step along the
        /// normal. Returns the first overload's Rebar, or null so the caller falls back.</summary>
        static Rebar FreeForm(Document doc, RebarBarType bt, Element host, List<Curve> path, XYZ normal, int n, double step)
        {
            try
            {
                // One polyline per copy: each bar is the shape translated a step along the normal.
                IList<IList<Curve>> paths = new List<IList<Curve>>();
                // step is already in feet. Copy i is shifted i × step along the normal, so copy 0
                // sits on the original path.
                for (int i = 0; i < n; i++)
                {
                    Transform tr = Transform.CreateTranslation(normal * (i * step));
                    paths.Add(path.Select(c => c.CreateTransformed(tr)).ToList());
                }

                // A fifth parameter of type RebarStyle is supplied as Standard.
                foreach (System.Reflection.MethodInfo m in typeof(Rebar).GetMethods()
                    .Where(m => m.Name == "CreateFreeForm" && m.IsStatic))
                {
                    System.Reflection.ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 5) continue;
                    if (ps[2].ParameterType != typeof(Element)) continue;
                    // The overload must accept a list of polylines, one per copy.
                    if (!ps[3].ParameterType.IsAssignableFrom(paths.GetType())) continue;
                    Type styleRef = ps[4].ParameterType;
                    // A by-ref fifth parameter receives null. A RebarStyle parameter receives
                    // Standard. Any other type is skipped on the next line.
                    object extra = styleRef.IsByRef ? null : styleRef == typeof(RebarStyle) ? (object)RebarStyle.Standard : null;
                    if (!(styleRef.IsByRef || styleRef == typeof(RebarStyle))) continue;

                    // The first overload that returns a Rebar wins. Any exception ends the search
                    // and yields null, sending the caller to the shape-driven path.
                    object raw = m.Invoke(null, new object[] { doc, bt, host, paths, extra });
                    if (raw is Rebar r) return r;
                    // Some API versions return a struct that carries the Rebar: accept that too.
                    System.Reflection.PropertyInfo rp = raw?.GetType().GetProperties()
                        .FirstOrDefault(p => typeof(Rebar).IsAssignableFrom(p.PropertyType));
                    if (rp?.GetValue(raw) is Rebar r2) return r2;
                }
            }
            catch { }
            return null;
        }

        /// <summary>Drops near-duplicate and collinear vertices, for stirrups typed with slack.</summary>
        static List<XYZ> Simplify(List<XYZ> p)
        {
            var outp = new List<XYZ>();
            foreach (XYZ q in p)
                if (outp.Count == 0 || outp[outp.Count - 1].DistanceTo(q) > 0.002) outp.Add(q);
            // Iterating backwards keeps RemoveAt from shifting indices that are still to be
            // visited. The first and last points are never removed.
            for (int i = outp.Count - 2; i > 0; i--)
            {
                var a = outp[i] - outp[i - 1]; var b = outp[i + 1] - outp[i];
                // Only a vertex where the path keeps the same direction is removed. A 180°
                // reversal has opposite unit vectors and stays.
                if (a.Normalize().IsAlmostEqualTo(b.Normalize(), 0.0001)) outp.RemoveAt(i);
            }
            return outp;
        }

        /// <summary>Selects the given elements in Revit and (optionally) frames the view on them.</summary>
        public static void Select(UIApplication app, IEnumerable<string> uids, bool zoom = false)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            if (uidoc == null) return;
            // Unique ids that no longer resolve to an element are dropped rather than failing the
            // selection.
            var ids = uids.Select(u => uidoc.Document.GetElement(u)?.Id)
                          .Where(i => i != null)
                          .ToList();
            uidoc.Selection.SetElementIds(ids);
            // ShowElements is called only with a non-empty list. The selection itself is replaced
            // even when the list is empty.
            if (zoom && ids.Count > 0) uidoc.ShowElements(ids);
        }
    }
}
