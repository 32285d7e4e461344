using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace NorviNix
{
    /// <summary>
    /// Deletes warnings; for an error that names bars of this run, deletes those bars so the rest commits.
    /// </summary>
    public class QuietWarnings : IFailuresPreprocessor
    {
        // Bar id → readable tag, mark and host, filled as bars are made.
        public Dictionary<long, string> Who { get; } = new Dictionary<long, string>();
        public List<string> Removed { get; } = new List<string>();
        public int RemovedBars { get; private set; }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor fa)
        {
            Document doc = fa.GetDocument();
            foreach (FailureMessageAccessor f in fa.GetFailureMessages())
            {
                if (f.GetSeverity() == FailureSeverity.Warning) { fa.DeleteWarning(f); continue; }
                // Taken out of Who, so a bar named by two errors counts once.
                var bars = f.GetFailingElementIds().Where(i => Who.ContainsKey(i.Value) && doc.GetElement(i) is Rebar).ToList();
                foreach (ElementId id in bars)
                {
                    Removed.Add(Who[id.Value]);
                    RemovedBars += ((Rebar)doc.GetElement(id)).Quantity;
                    Who.Remove(id.Value);
                }
                if (bars.Count > 0) fa.DeleteElements(bars);
            }
            return FailureProcessingResult.ProceedWithCommit;
        }
    }
}
