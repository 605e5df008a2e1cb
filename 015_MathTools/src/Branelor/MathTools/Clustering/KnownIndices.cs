namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Names of the cluster-count indices that ClusterIndices computes.
    /// </summary>
    public static class KnownIndices
    {
        public const string CalinskiHarabasz = "CalinskiHarabasz";
        public const string Hartigan = "Hartigan";
        public const string Beale = "Beale";
        public const string DudaHart = "DudaHart";
        public const string Pseudot2 = "Pseudot2";
    }
}
