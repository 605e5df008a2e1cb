/*
 * Returns the cluster list given to the constructor on every call, whatever values are passed in.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    public class DummyClustering : I1DClustering
    {
        private readonly List<int> _clusters;

        public DummyClustering(List<int> clusters)
        {
            _clusters = clusters;
        }

        public List<int> PerformClustering(List<double> values) => _clusters;
    }
}
