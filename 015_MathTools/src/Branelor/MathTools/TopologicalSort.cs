/*
 * Orders items so each one comes after everything it depends on, using a depth-first walk that
 * adds each item once, after its dependencies. A shared visited map marks items as in progress
 * (true) or finished (false). Meeting an in-progress item again means a cycle.
 */
using System;
using System.Collections.Generic;

namespace Branelor.MathTools
{
    public static class TopologicalSort
    {
        public static List<T> Sort<T>(Dictionary<T, IEnumerable<T>> itemsWithDependencies, bool ignoreCycles = false, IEqualityComparer<T> comparer = null)
        {
            List<T> sorted = new List<T>();
            // The optional comparer applies only to this map; lookups in the input dictionary use
            // that dictionary's own comparer.
            Dictionary<T, bool> visited = new Dictionary<T, bool>(comparer);

            foreach (T key in itemsWithDependencies.Keys)
            {
                Visit(key, itemsWithDependencies, sorted, visited, ignoreCycles);
            }
            return sorted;
        }

        private static void Visit<T>(T item, Dictionary<T, IEnumerable<T>> itemsWithDependencies, List<T> sorted, Dictionary<T, bool> visited, bool ignoreCycles)
        {
            bool hasEntry;
            bool inProcess = false;

            if (!(hasEntry = visited.TryGetValue(item, out inProcess)))
            {
                visited[item] = true;

                // Every dependency must itself be a key, or the indexer throws
                // KeyNotFoundException.
                var dependencies = itemsWithDependencies[item];

                // We allow dependencies to be null to support sorting "things" which are singletons or dont have an ordering preference
                if (dependencies != null)
                {
                    foreach (T dependancy in dependencies)
                    {
                        Visit(dependancy, itemsWithDependencies, sorted, visited, ignoreCycles);
                    }
                }
                visited[item] = false;
            }
            else
            {
                // With ignoreCycles, the repeated item is skipped here and added later, when its
                // own outer visit finishes.
                if (inProcess && !ignoreCycles)
                {
                    // A visited entry that is inProcess here is a circular dependancy 
                    throw new ArgumentException("Cyclic dependency found! ");
                }
            }
            if (!hasEntry)
            {
                sorted.Add(item);
            }
        }
    }
}
