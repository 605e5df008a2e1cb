namespace Branelor.MathTools.Clustering
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Structure holding all relevant information about a merge step in computing a dendrogram.
    /// </summary>
    public struct DendrogramEntry
    {
        /// <summary>
        /// ID ("Name") of the created node.
        /// </summary>
        public int NodeID;

        /// <summary>
        /// ID ("Name") of the first joined node.
        /// </summary>
        public int ContainedFirstNode;

        /// <summary>
        /// ID ("Name") of the second joined node.
        /// </summary>
        public int ContainedSecondNode;

        /// <summary>
        /// Distance between both, higher node identifier.
        /// </summary>
        public double Distance;

        /// <summary>
        /// String Override.
        /// </summary>
        /// <returns>Textual representation.</returns>
        override public string ToString()
        {
            return string.Format("Node {0}: {1}+{2} with Dist. {3}", this.NodeID, this.ContainedFirstNode, this.ContainedSecondNode, this.Distance);
        }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        /// <param name="id">Node ID the join was assigned to.</param>
        /// <param name="firstNode">First node being joined.</param>
        /// <param name="secondNode">Second node being joined.</param>
        /// <param name="dist">Distance between both nodes.</param>
        public DendrogramEntry(int id, int firstNode, int secondNode, double dist)
        {
            this.NodeID = id;
            this.ContainedFirstNode = firstNode;
            this.ContainedSecondNode = secondNode;
            this.Distance = dist;
        }
    }

    /// <summary>
    /// Class to compare DendrogramEntries.
    /// </summary>
    public class DendrogramEntryComparer : IEqualityComparer<DendrogramEntry>
    {
        /// <summary>
        /// Tolerance on comparisons.
        /// </summary>
        private double eps;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="eps">Tolerance on comparisons.</param>
        public DendrogramEntryComparer(double eps = 0.0001)
        {
            this.eps = eps;
        }

        /// <summary>
        /// Equality method.
        /// </summary>
        /// <param name="x">Left operand.</param>
        /// <param name="y">Right operand.</param>
        /// <returns>Whether x and y are equal within tolerance.</returns>
        public bool Equals(DendrogramEntry x, DendrogramEntry y)
        {
            var idEq = x.NodeID == y.NodeID;
            var contEq = (x.ContainedFirstNode == y.ContainedFirstNode && x.ContainedSecondNode == y.ContainedSecondNode) ||
                (x.ContainedFirstNode == y.ContainedSecondNode && x.ContainedSecondNode == y.ContainedFirstNode);
            var distEq = Math.Abs(x.Distance - y.Distance) <= eps;

            return idEq && contEq && distEq;
        }

        /// <summary>
        /// Hash Method.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <returns>Hash.</returns>
        public int GetHashCode(DendrogramEntry obj)
        {
            return obj.NodeID.GetHashCode() ^ (obj.ContainedFirstNode ^ obj.ContainedSecondNode).GetHashCode();
        }
    }
}
