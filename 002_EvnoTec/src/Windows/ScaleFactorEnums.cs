namespace EvnoTec.Windows
{
    /// <summary>Whether ScaleFactor.Scale multiplies by the factor or undoes it.</summary>
    public enum ScaleFactorAction
    {
        Scale,
        Restore
    }

    /// <summary>How a scaled value is rounded.</summary>
    public enum ScaleFactorRounding
    {
        None,
        RoundToEven,
        RoundAwayFromZero,
        Floor,
        Ceiling,
        Truncate
    }

    /// <summary>How a two-dimensional scale factor is reduced to one value.</summary>
    public enum ScaleFactorReduction
    {
        X,
        Y,
        Min,
        Max,
        Average
    }
}
