using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools
{
    /// <summary>
    /// Dijkstra algorithm for finding the shortest path from a node to other nodes
    /// </summary>
    public static class Dijkstra
    {
        /// <summary>
        /// Finds a shortest path from a node to another
        /// </summary>
        /// <param name="edges"> Dictionary: key: node to which the edges starts. Value: List of tuples. Each tuple represents an edge as a connected node and a value (weight of the edge, as for examle the distance between the nodes). If any edges will start from the targetNode make sure that the key is in the dictionary.</param>
        /// <param name="startNode">Node from which the search of the shortest path will start.</param>
        /// <param name="targetNode">Target node at the end of the path</param>
        /// <param name="performChecks">Iff true, the edges are checked for invalid values, byt this requires more computation time.</param>
        /// <returns>A list of nodes describing the shortest path</returns>
        public static List<int> FindShortestPath(Dictionary<int, List<Tuple<int, double>>> edges, int startNode, int targetNode, bool performChecks = true)
        {
            return FindShortestPaths(edges, startNode, new List<int> { targetNode }, performChecks)[targetNode];
        }

        /// <summary>
        /// Finds a multiple shortest paths from a startNode to other nodes
        /// </summary>
        /// <param name="edges"> Dictionary: key: node to which the edges starts. Value: List of tuples. Each tuple represents an edge as a connected node and a value (weight of the edge, as for examle the distance between the nodes). If any edges will start from a targetNode make sure that a key is created for this node in the dictionary.</param>
        /// <param name="startNode">Node from which the search of the shortest path will start.</param>
        /// <param name="targetNodes">A list of target nodes at the end of each path</param>
        /// <param name="performChecks">Iff true, the edges are checked for invalid values, byt this requires more computation time.</param>
        /// <returns>A list of nodes describing the shortest path</returns>
        public static Dictionary<int, List<int>> FindShortestPaths(Dictionary<int, List<Tuple<int, double>>> edges, int startNode, List<int> targetNodes, bool performChecks = true)
        {
            if (performChecks)
            {
                if (!edges.ContainsKey(startNode)) throw new ArgumentException("startNode invalid");
                if (targetNodes.Count == 0) throw new ArgumentException("You didn't specify any target nodes");
                foreach (var item in targetNodes)
                {
                    if (edges.SelectMany(d => d.Value).All(d => d.Item1 != item)) throw new ArgumentException("there is an invalid target node");
                }//foreach                
                if (edges.Keys.Any(d => d == int.MinValue) || edges.SelectMany(d => d.Value).Any(d => d.Item1 == int.MinValue)) throw new ArgumentException("You used " + int.MinValue + " as a node identification. This number is not valid");
                if (edges.Values.Any(d => d.Any(e => e.Item2 < 0))) throw new ArgumentException("edges with negative values detected");
            }//fi

            var nodes = ApplyDijkstraAlgorithm(edges, startNode, targetNodes);

            var results = ExtractResults(startNode, targetNodes, nodes);
            return results;
        }

        private static Dictionary<int, PathNode> ApplyDijkstraAlgorithm(Dictionary<int, List<Tuple<int, double>>> edges, int startNode, List<int> targetNodes)
        {
            var nodes = edges.Keys.ToDictionary(d => d, d => new PathNode());
            int curNode = startNode;
            var curNodeB = nodes[curNode];
            var curNodeDist = 0d;//mesafe sıfır
            curNodeB.Distance = curNodeDist;
            curNodeB.Visited = true;
            curNodeB.Previous = curNode;
            while (!targetNodes.All(d => nodes[d].Visited))
            {
                var distances = nodes.ToDictionary(d => d.Key, d => d.Value.Distance);
                nodes[curNode].Distance = double.NaN;
                foreach (var edge in edges[curNode])
                {
                    int dest = edge.Item1;

                    if (nodes[dest].Visited) continue;
                    if (double.IsNaN(distances[dest]) || distances[dest] > distances[curNode] + edge.Item2)
                    {
                        nodes[dest].Distance = distances[curNode] + edge.Item2;
                        nodes[dest].Previous = curNode;
                    }//if 
                    else
                    {
                        nodes[dest].Distance = distances[dest];
                    }//else
                }//foreach 
                var minDist = double.PositiveInfinity;
                int curNode2 = int.MinValue;
                foreach (var node in nodes.Where(d => !double.IsNaN(d.Value.Distance)))
                {
                    if (node.Value.Distance < minDist)
                    {
                        minDist = node.Value.Distance;
                        curNode2 = node.Key;
                    }//fi
                }//foreach
                if (double.IsPositiveInfinity(minDist)) break;
                curNode = curNode2;
                nodes[curNode].Visited = true;
            }//while

            return nodes;
        }

        private static Dictionary<int, List<int>> ExtractResults(int startNode, List<int> targets, Dictionary<int, PathNode> nodes)
        {
            var results = new Dictionary<int, List<int>>();//suan elimizde olan targetlar

            foreach (var target in targets)
            {
                results.Add(target, new List<int>());
                if (!nodes[target].Visited) continue;

                var curNode2 = target;//en sondaki target
                while (curNode2 != startNode)
                {
                    results[target].Add(curNode2);

                    curNode2 = nodes[curNode2].Previous;
                }//while
                results[target].Add(startNode);
                results[target].Reverse();
            }
            return results;
        }

        /// <summary>
        /// Spot on node for the Dijkstra algorithm
        /// </summary>
        private class PathNode
        {
            private bool m_Visited;
            private double m_Dist;
            private int m_predecessor;
            /// <summary>
            /// True iff the node has already been validated
            /// </summary>
            public bool Visited
            {
                get { return m_Visited; }

                set { m_Visited = value; }
            }

            /// <summary>
            /// Shortest distance to the node from the startNode
            /// </summary>
            public double Distance
            {
                get { return m_Dist; }

                set { m_Dist = value; }
            }

            /// <summary>
            /// The previous node in the shortest path
            /// </summary>
            public int Previous
            {
                get { return m_predecessor; }

                set { m_predecessor = value; }
            }

            /// <summary>
            /// Creates a new node
            /// </summary>
            public PathNode()
            {
                Visited = false;
                Distance = double.NaN;
                Previous = int.MinValue;
            }
        }
    }
}
