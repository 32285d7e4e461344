using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace NorviNix
{
    /// <summary>What this add-in placed in a host, told by the prefix Apply writes in Comments.</summary>
    public static class Extract
    {
        internal const string Prefix = "Seldezo · ";

        /// <summary>The add-in's Rebar, AreaReinforcement and PathReinforcement in a valid host.</summary>
        public static List<Element> SeldezoRebars(Element host)
        {
            RebarHostData hd = RebarHostData.GetRebarHostData(host);
            return hd.GetRebarsInHost().Cast<Element>().Concat(hd.GetAreaReinforcementsInHost()).Concat(hd.GetPathReinforcementsInHost())
                .Where(e => (e.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsString() ?? "").StartsWith(Prefix))
                .ToList();
        }
    }
}
