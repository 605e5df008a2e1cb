namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// How data are centered before they are projected onto the principal components.
    /// </summary>
    public enum enCenteringMethod
    {
        /// <summary>Data are already centered.</summary>
        None,
        /// <summary>Subtract the column means of the data (copy).</summary>
        SampleMean,
        /// <summary>Subtract the column means of the data in place.</summary>
        SampleMeanInPlace,
        /// <summary>Subtract the means the PCA was computed with (copy).</summary>
        PCAMean,
        /// <summary>Subtract the means the PCA was computed with, in place.</summary>
        PCAMeanInPlace
    }
}
