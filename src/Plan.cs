using System.Collections.Generic;

namespace NorviNix
{
    /// <summary>A reinforcement design, read from JSON: lengths and points in cm, diameters in mm.</summary>
    public class Plan
    {
        // Beams go with the columns.
        public List<PlanColumn> Columns { get; set; } = new();
        public List<PlanColumn> Foundations { get; set; } = new();
        public List<PlanSlab> Slabs { get; set; } = new();
    }

    public class PlanColumn
    {
        public string Uid { get; set; }
        public string Tag { get; set; }
        public List<RebarSet> Sets { get; set; } = new();
        public ElemLabels Labels { get; set; }
        public string Design { get; set; }
    }

    /// <summary>N bars S cm apart along Normal. Role "long" is a standard bar, else a stirrup or tie;
    /// Hooks in degrees and Orient ("left"/"right") at start and end.</summary>
    public class RebarSet
    {
        public string Mark { get; set; }
        public string Label { get; set; }
        public string Role { get; set; }
        public double Dia { get; set; }
        public int N { get; set; }
        public double S { get; set; }
        public List<double[]> Pts { get; set; } = new();
        public double[] Normal { get; set; }
        public int[] Hooks { get; set; }
        public string[] Orient { get; set; }
    }

    public class ElemLabels
    {
        public string Marca { get; set; }
        public string Seccion { get; set; }
        public string Armado { get; set; }
        public string Estribos { get; set; }
    }

    public class PlanSlab
    {
        public string Uid { get; set; }
        public string Tag { get; set; }
        public List<RebarSet> Sets { get; set; } = new();
        public List<RebarSet> All { get; set; } = new();
        public PlanArea Area { get; set; }
        public List<PlanPath> Paths { get; set; } = new();
    }

    /// <summary>A boundary, its major direction and layers.</summary>
    public class PlanArea
    {
        public List<double[]> Pts { get; set; } = new();
        public double[] Dir { get; set; }
        public List<AreaLayer> Layers { get; set; } = new();
    }

    /// <summary>Face "top" or "bottom"; Dir 1 major, 2 minor.</summary>
    public class AreaLayer
    {
        public string Face { get; set; }
        public int Dir { get; set; }
        public double Dia { get; set; }
        public double S { get; set; }
    }

    /// <summary>Bars L cm long, S cm apart, along the path Pts.</summary>
    public class PlanPath
    {
        public List<double[]> Pts { get; set; } = new();
        public double Dia { get; set; }
        public double S { get; set; }
        public double L { get; set; }
        public bool Flip { get; set; }
    }

    public class ApplyResult
    {
        public bool Ok { get; set; }
        public int Created { get; set; }
        public int Deleted { get; set; }
        public int Sets { get; set; }
        public List<string> Warnings { get; set; } = new();
        public List<ApplyError> Errors { get; set; } = new();
        // Mark → shape name.
        public Dictionary<string, string> Shapes { get; set; } = new();
    }

    public class ApplyError
    {
        public string Uid { get; set; }
        public string Mark { get; set; }
        public string Msg { get; set; }
    }
}
