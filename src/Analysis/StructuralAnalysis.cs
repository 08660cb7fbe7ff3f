/*
 * The analysis of the model's own load sets as the main window's "run" (F5) makes it: every load
 * case and then every combination, first order or, with the model's P-Δ switch on, second order
 * with the nominal stiffness. A set with spectrum load cases is solved for its static part and
 * shown as that part ± the spectrum response. RunF5 streams the sets into a ResultStore and adds
 * one envelope per combination type; Rebuild restores a set from saved displacements.
 */
using System;
using System.Collections.Generic;
using SOLLAVIK.Frame3D.Model;

namespace SOLLAVIK.Frame3D.Analysis;

public static class StructuralAnalysis
{
    /// <summary>
    /// Second-order elastic analysis with the nominal stiffness: P-Δ and P-δ (consistent geometric
    /// stiffness, members cut into at least four elements). A new instance each time, so callers
    /// may set its properties.
    /// </summary>
    public static AnalysisOptions SecondOrderNominal =>
        new AnalysisOptions { PDelta = true, ConsistentGeometric = true, MinPieces = 4, Label = "2nd order" };

    /// <summary>The options the model's P-Δ switch stands for.</summary>
    private static AnalysisOptions OptionsOf(DrawingModel model) =>
        model.PDelta ? SecondOrderNominal : AnalysisOptions.FirstOrder;

    /// <summary>Every load case, then every combination, in the model's order.</summary>
    public static List<LoadSet> AllLoadSets(DrawingModel model)
    {
        var sets = new List<LoadSet>();
        foreach (LoadCase c in model.LoadCases) sets.Add(LoadSet.ForCase(c));
        foreach (LoadCombination c in model.Combinations) sets.Add(LoadSet.ForCombination(c));
        return sets;
    }

    /// <summary>
    /// One load set: the static part solved, and where the set holds spectrum cases, the result
    /// as the static part ± the spectrum response.
    /// </summary>
    public static AnalysisResult Run(DrawingModel model, LoadSet loads)
    {
        List<SpectrumTerm> terms = ResponseSpectrum.TermsFor(model, loads);
        AnalysisResult r = FrameSolver.Run(model, ResponseSpectrum.StaticPart(model, loads), OptionsOf(model));
        r.Method = model.DesignMethod;
        if (terms.Count == 0) return r;
        r.Spectrum.AddRange(terms);
        return ResponseSpectrum.AsEnvelope(r);
    }

    /// <summary>A set rebuilt from its saved displacements and iteration count, without solving again.</summary>
    public static AnalysisResult Rebuild(DrawingModel model, LoadSet loads, double[] u, int iterations)
    {
        AnalysisOptions opt = OptionsOf(model).Clone();
        opt.PresetU = u;
        opt.PresetIterations = iterations;
        AnalysisResult r = FrameSolver.Run(model, loads, opt);
        r.Method = model.DesignMethod;
        return r;
    }

    /// <summary>
    /// Analyses every load set into a store (beside the model when a results path is given) and
    /// adds the envelope of each combination type that has two or more combinations.
    /// <paramref name="progress"/> gets the index of the set about to run, the number of sets and
    /// its name; a null name marks the envelopes at the end.
    /// </summary>
    public static ResultStore RunF5(DrawingModel model, Action<int, int, string?>? progress, string? resultsPath = null)
    {
        var store = resultsPath != null ? new ResultStore(model, resultsPath) : new ResultStore(model);
        List<LoadSet> sets = AllLoadSets(model);
        var types = new[] { CombinationType.Strength, CombinationType.Service, CombinationType.Allowable };
        var titles = new[] { "Envelope – strength combinations", "Envelope – service combinations", "Envelope – ASD combinations" };
        var builders = new EnvelopeBuilder[types.Length];
        try
        {
            for (int k = 0; k < sets.Count; k++)
            {
                progress?.Invoke(k, sets.Count, sets[k].Name);
                AnalysisResult r = Run(model, sets[k]);
                store.Add(r);
                int t = sets[k].Combination != null ? Array.IndexOf(types, sets[k].Combination!.Type) : -1;
                if (t >= 0) (builders[t] ??= new EnvelopeBuilder(titles[t])).Add(r, true);
            }
            progress?.Invoke(sets.Count, sets.Count, null);
            foreach (EnvelopeBuilder? b in builders)
                if (b != null && b.Count >= 2) store.Add(b.Finish());
        }
        catch
        {
            store.Dispose();
            throw;
        }
        return store;
    }

    /// <summary>The analysis method as the reports name it.</summary>
    public static string Name(AnalysisMethod method) => method switch
    {
        AnalysisMethod.PDelta => "second-order P-Δ analysis",
        AnalysisMethod.SecondOrderElastic => "second-order elastic analysis",
        AnalysisMethod.DirectAnalysis => "second-order analysis, Direct Analysis Method",
        _ => "first-order analysis",
    };
}
