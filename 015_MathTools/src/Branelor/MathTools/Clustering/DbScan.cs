/*
 * Groups multi-dimensional observations by density. A point starts a cluster when its
 * eps-neighbourhood, the point itself included, holds at least minPts points, and the cluster
 * grows through neighbours that are dense as well; a point that starts nothing and is never
 * reached is marked noise. PerformClustering turns matrix columns into DataPoint objects and
 * DoClustering walks them, calling CreateCluster on each unlabelled one. CreateCluster finds
 * neighbours by Euclidean distance through GetDensityUpstream. The only shared state is each
 * DataPoint's ClusterId field, changed in place and read back at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;

/// <summary>
/// Holds one observation and its label: Unvisited before processing, Noise, or a cluster id counted
/// upward from 1.
/// </summary>
internal class DataPoint
{
    public const int Noise = -1;
    public const int Unvisited = 0;
    public int ClusterId;
    public readonly Vector Coordinates;

    public DataPoint(double[] values)
    {
        Coordinates = new DenseVector(values);
    }
}

namespace Branelor.MathTools.Clustering
{
    public class DbScan : IMultiDimClustering
    {
        private readonly double _eps;
        private readonly int _minPts;

        /// <summary>
        /// A clustering method based on maximum distance
        /// </summary>
        /// <param name="eps">"Radius"</param>
        /// <param name="minPts">Min cluster size</param>
        public DbScan(double eps, int minPts)
        {
            _eps = eps;
            _minPts = minPts;
        }

        /// <summary>
        /// Clustering algorithm corresponding to the pseudo-code
        /// http://en.wikipedia.org/wiki/DBSCAN
        /// </summary>
        private List<List<DataPoint>> DoClustering(List<DataPoint> points)
        {
            if (points == null) return null;
            // Ids start at 1 so that 0 can mean Unvisited and -1 can mean Noise; the id only
            // advances when CreateCluster actually builds a cluster.
            int clusterId = 1;
            int len = points.Count;
            for (int i = 0; i < len; i++)
            {
                DataPoint point = points[i];
                if (point.ClusterId == DataPoint.Unvisited &&
                    CreateCluster(points, point, clusterId, _eps, _minPts))
                {
                    ++clusterId;
                }
            }
            // Ids are handed out as 1, 2, 3 and so on, so the highest label is the number of
            // clusters. With labels -1, 1 and 2 this gives two lists, a point labelled 2 goes to
            // index 1, and noise points are left out.
            int cls = points.Count == 0 ? 0 : points.OrderBy(k => k.ClusterId).Last().ClusterId;
            List<List<DataPoint>> res = new List<List<DataPoint>>();
            if (cls < 1) return res;
            for (int i = 0; i < cls; i++)
            {
                res.Add(new List<DataPoint>());
            }

            foreach (var it in points)
            {
                if (it.ClusterId > 0)
                {
                    res[it.ClusterId - 1].Add(it);
                }
            }

            return res;
        }

        /// <summary>
        /// Scans the whole list on every call, so each neighbour search costs one distance per
        /// point.
        /// </summary>
        private static List<DataPoint> GetDensityUpstream(List<DataPoint> points, DataPoint point, double eps)
        {
            List<DataPoint> pts = new List<DataPoint>();
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                // Distance is the L2 norm of the difference, so the query point itself, at
                // distance 0, is included whenever eps is non-negative.
                if (!((p.Coordinates - point.Coordinates).L2Norm() <= eps)) continue;
                pts.Add(p);
            }

            return pts;
        }


        private static bool CreateCluster(List<DataPoint> points, DataPoint point, int clusterId, double eps, int minPts)
        {
            var pts = GetDensityUpstream(points, point, eps);

            // The count includes the point itself, so with minPts 3 a point needs two other points
            // within eps. A point marked Noise here can still join a later cluster as a border
            // point.
            if (pts.Count < minPts)
            {
                point.ClusterId = DataPoint.Noise;
                return false;
            }

            for (int i = 0; i < pts.Count; i++)
            {
                pts[i].ClusterId = clusterId;
            }
            // From here pts is the work queue of points still to expand; the seed leaves it
            // because its neighbourhood has just been examined.
            pts.Remove(point);
            while (pts.Count > 0)
            {
                DataPoint pointN = pts[0];
                var pN = GetDensityUpstream(points, pointN, eps);
                if (pN.Count >= minPts)
                {
                    for (int i = 0; i < pN.Count; i++)
                    {
                        DataPoint pt = pN[i];
                        // Only unvisited points are queued for expansion; noise points join as
                        // border points but are not expanded, since their own neighbourhood was
                        // already found too small.
                        if (pt.ClusterId == DataPoint.Unvisited || pt.ClusterId == DataPoint.Noise)
                        {
                            if (pt.ClusterId == DataPoint.Unvisited)
                            {
                                pts.Add(pt);
                            }
                            pt.ClusterId = clusterId;
                        }
                    }
                }
                pts.Remove(pointN);
            }
            return true;
        }

        #region IMultiDim

        /// <summary>
        /// The cluster count follows from eps and minPts, so fixing it and the confidence queries
        /// are not supported and throw.
        /// </summary>
        public bool EstimatesClusterNumber => true;
        public List<int> PerformClustering(Matrix<double> observations)
        {
            List<DataPoint> pts = new List<DataPoint>();
            //Observations should be colums, features rows
            for (int i = 0; i < observations.ColumnCount; i++)
            {
                // Each column becomes one point, so the matrix rows act as the features.
                var col = observations.Column(i);
                pts.Add(new DataPoint(col.ToArray()));
            }

            // The grouped lists are not needed here; labels are read from each point's ClusterId,
            // in column order.
            DoClustering(pts);

            var ret = new List<int>();
            foreach (var point in pts)
            {
                // Ids are shifted to start at 0, so id 1 becomes 0 while noise stays -1.
                if (point.ClusterId != DataPoint.Noise)
                    ret.Add(point.ClusterId - 1);
                else
                    ret.Add(point.ClusterId);
            }

            return ret;
        }

        public void SetClusterNumber(int clusterNumber)
        {
            throw new NotSupportedException();
        }

        public List<(int, double)> GetClusterMembershipWithConfidence(Matrix<double> observations)
        {
            throw new NotSupportedException();
        }

        public List<List<(int, double)>> GetAllClusterMembershipConfidences(Matrix<double> observations)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
