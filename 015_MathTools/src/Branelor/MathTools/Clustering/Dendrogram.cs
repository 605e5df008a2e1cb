using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Clustering
{
    public class Dendrogram
    {
        private List<DendrogramEntry> _Seq;
        private Dictionary<int, List<int>> _LeafsDictionary;
        private int _CountOfLeafs;
        private int _CountOfNodes;
        private readonly HierarchicalClustering.AgglomerativeMethods _Method;

        public int CountOfLeafs { get { return _CountOfLeafs; } }
        public int CountOfNodes { get { return _CountOfNodes; } }
        public int RootNode { get { return _CountOfNodes - 1; } }
        public HierarchicalClustering.AgglomerativeMethods Method { get { return _Method; } }

        public DendrogramEntry this[int i] { get { return _Seq[i]; } }
        /// <summary>
        /// Given an agglomerative hierarchical clustering this generates a iterator returning the clusters in reverse order (last merges first).
        /// </summary>
        public IEnumerable<(int, int, int)> NextSplit
        {
            get
            {
                SortedList<double, int> Memory = new SortedList<double, int>(new TieKeepingComparer<double>()) { { _Seq.Last().Distance, _Seq.Last().NodeID } };
                while (CountOfLeafs <= Memory.Values.Last())
                {
                    var NodeId = Memory.Values.Last();
                    Memory.RemoveAt(Memory.Count - 1);
                    var Entry = _Seq[NodeId - CountOfLeafs];
                    Memory.Add(HeightOfNode(Entry.ContainedFirstNode), Entry.ContainedFirstNode);
                    Memory.Add(HeightOfNode(Entry.ContainedSecondNode), Entry.ContainedSecondNode);
                    yield return (NodeId, Entry.ContainedFirstNode, Entry.ContainedSecondNode);
                }
            }
        }

        public bool IsInternalNode(int node)
        {
            for (int i = _CountOfLeafs; i <= node; i++)
            {
                if (node < _CountOfNodes) return true;
            }
            return false;
        }
        public bool IsLeaf(int node)
        {
            for (int i = 0; i <= node; i++)
            {
                if (node < _CountOfLeafs) return true;
            }
            return false;
        }
        /// <summary>
        /// Height of a node in the dendrogram. Linkage distance (Height) is -1 for the leafs, ascending with increasing depth up to the root.
        /// </summary>
        /// <param name="nodeId">ID of the node whose heigth should be determined.</param>
        public double HeightOfNode(int nodeId)
        {
            if (nodeId < _CountOfLeafs) return -1d;
            else return _Seq[nodeId - _CountOfLeafs].Distance;
        }
        /// <summary>
        /// The height of the root node.
        /// </summary>
        public double MaximalHeight { get { return _Seq[_Seq.Count - 1].Distance; } }

        #region consructor functions

        public Dendrogram(HierarchicalClustering.AgglomerativeMethods method, Matrix<double> dissMatrix)
        {
            this._Method = method;
            this._Seq = HierarchicalClustering.NNChainLinkage(method, dissMatrix);
            this._CountOfLeafs = dissMatrix.RowCount;
            this._CountOfNodes = this._CountOfLeafs + this._Seq.Count;
            this._LeafsDictionary = GetLeafsDictionary(_Seq, _CountOfLeafs);
        }

        private static Dictionary<int, List<int>> GetLeafsDictionary(List<DendrogramEntry> _Seq, int _CountOfLeafs)
        {
            Dictionary<int, List<int>> Temp = new Dictionary<int, List<int>>();
            foreach (DendrogramEntry Entry in _Seq)
            {
                List<int> List = new List<int>();
                if (Entry.ContainedFirstNode < _CountOfLeafs) List.Add(Entry.ContainedFirstNode);
                else
                {
                    List.AddRange(Temp[Entry.ContainedFirstNode]);
                }
                if (Entry.ContainedSecondNode < _CountOfLeafs) List.Add(Entry.ContainedSecondNode);
                else
                {
                    List.AddRange(Temp[Entry.ContainedSecondNode]);
                }
                List.Sort();
                Temp[Entry.NodeID] = List;
            }
            return Temp;
        }
        /// <summary>
        /// Computes the IDs of all leafs (observations) contained in the subtree at node ´nodeId´.
        /// </summary>
        /// <param name="nodeId">Root node of the considered subtree.</param>
        public List<int> GetContainedLeafs(int nodeId)
        {
            List<int> Temp = new List<int>();
            if (nodeId < CountOfLeafs) Temp.Add(nodeId);
            else
            {
                Temp.AddRange(_LeafsDictionary[nodeId]);
            }
            return Temp;
        }
        /// <summary>
        /// Retrieves 'count' clusters by carving off the highest (most distant) height.
        /// Every cluster is represented by a list of leafs (i.e. observation indices)
        /// contained in the subtree rooted at this node.
        /// </summary>
        /// <param name="count">Number of clusters</param>
        public List<List<int>> GetClustering(int count)
        {
            if (count <= 0) throw new ArgumentOutOfRangeException(string.Format("User specified value '{0}' is to large. The dendrogram can only generate upto number of observations clusters.", CountOfLeafs));

            if (count > CountOfLeafs) throw new ArgumentOutOfRangeException(string.Format("User specified value '{0}' is to large. The dendrogram can only generate upto number of observations clusters.", CountOfLeafs));

            SortedList<double, int> Memory = new SortedList<double, int>(new TieKeepingComparer<double>()) { { _Seq.Last().Distance, _Seq.Last().NodeID } };
            while (Memory.Count < count)
            {
                var NodeId = Memory.Values.Last();
                Memory.RemoveAt(Memory.Count - 1);
                var Entry = _Seq[NodeId - CountOfLeafs];
                Memory.Add(HeightOfNode(Entry.ContainedFirstNode), Entry.ContainedFirstNode);
                Memory.Add(HeightOfNode(Entry.ContainedSecondNode), Entry.ContainedSecondNode);
            }
            return Memory.Values.Select(GetContainedLeafs).ToList();
        }
        /// <summary>
        /// Given a dendrogram the cutTreeAtHeight function cuts the tree at the given height.
        /// Each cluster lies in a seperate subtree which is determined via its root node.
        /// The cluster is then determined via the GetContainedLeafs function.
        /// </summary>
        public List<List<int>> CutTreeAtHeight(double height)
        {
            List<int> SubTreeRootIDs = new List<int>();
            for (int i = _Seq.Count - 1; i >= 0; i--)
            {
                if (height < _Seq[i].Distance)
                {
                    if (HeightOfNode(_Seq[i].ContainedFirstNode) <= height) SubTreeRootIDs.Add(_Seq[i].ContainedFirstNode);
                    if (HeightOfNode(_Seq[i].ContainedSecondNode) <= height) SubTreeRootIDs.Add(_Seq[i].ContainedSecondNode);
                }
                else
                {
                    if (i == _Seq.Count - 1) SubTreeRootIDs.Add(_Seq[i].NodeID);
                    break;
                }
            }
            return SubTreeRootIDs.Select(GetContainedLeafs).ToList();
        }

        #endregion

        /// <summary>
        /// Comparer that never reports equality, so that equal keys can be stored in a sorted list.
        /// </summary>
        private class TieKeepingComparer<T> : IComparer<T> where T : IComparable
        {
            public int Compare(T x, T y)
            {
                int Result = x.CompareTo(y);
                if (Result == 0) return 1;
                return Result;
            }
        }
    }
}
