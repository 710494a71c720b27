/*
 * Sorts vertices by Kahn's method: AddEdge records each edge and raises its target's in-degree,
 * and Sort repeatedly emits vertices whose remaining in-degree is zero. Edges must be added before
 * Sort, which works on a copy of the degrees and so can be called again.
 */
using System;
using System.Collections.Generic;

namespace Cordova.UtilityClasses
{
    // Orders vertices 0..count-1 so that every edge's "from" comes before its "to".
    public class TopologicalSorter
    {
        private readonly List<int>[] edges;
        private readonly int[] inDegree;

        public TopologicalSorter(int count)
        {
            edges = new List<int>[count];
            inDegree = new int[count];
            for (int i = 0; i < count; i++)
                edges[i] = new List<int>();
        }

        public int AddVertex(int index)
        {
            // Returns the index unchanged and records nothing; every vertex below count already
            // exists.
            return index;
        }

        public void AddEdge(int from, int to)
        {
            edges[from].Add(to);
            inDegree[to]++;
        }

        public int[] Sort()
        {
            int[] degree = (int[])inDegree.Clone();
            var ready = new Queue<int>();
            var order = new List<int>();
            for (int i = 0; i < degree.Length; i++)
                if (degree[i] == 0)
                    ready.Enqueue(i);
            // For three vertices with edges 2→0 and 0→1 only 2 starts ready, giving the order 2,
            // 0, 1; ready vertices leave in queue order.
            while (ready.Count > 0)
            {
                int v = ready.Dequeue();
                order.Add(v);
                foreach (int to in edges[v])
                    if (--degree[to] == 0)
                        ready.Enqueue(to);
            }
            // Vertices on a cycle never reach in-degree zero, so they are missing from order.
            if (order.Count < degree.Length)
                throw new InvalidOperationException("The model dependencies contain a cycle.");
            return order.ToArray();
        }
    }
}
