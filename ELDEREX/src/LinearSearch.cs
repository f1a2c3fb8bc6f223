/*
 * Finds the items nearest to a target by comparing it with every item through a caller-supplied
 * distance delegate. Create must be called before Search. Search keeps its candidates sorted
 * farthest first, so index 0 is always the worst match kept, and it returns results nearest first.
 * NodeStruct holds a tree node's level, index and radius.
 */
using System.Collections.Generic;
using System;

namespace ELDEREX
{
    /// <summary>
    /// An implementation of a linear search where the input is taking as a reference. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LinearSearch<T>
    {
        /// <summary>
        /// Holds the caller's array itself, so later changes to it are seen by Search.
        /// </summary>
        T[] items;
        CalculateDistance<T> calculateDistance;

        public LinearSearch() { }

        public void Create(T[] newItems, CalculateDistance<T> distanceCalculator)
        {
            items = newItems;
            calculateDistance = distanceCalculator;
        }

        public void Search(T target, int numberOfResults, out T[] results, out double[] distances)
        {
            List<HeapItem> result_index_heap = new List<HeapItem>();

            for (int i = 0; i < items.Length; i++)
            {
                double d = calculateDistance(target, items[i]);
                // An item enters while fewer than numberOfResults are kept, or when it is closer
                // than the farthest kept item; an item tying that distance is skipped.
                if (result_index_heap.Count < numberOfResults || d < result_index_heap[0].dist)
                {
                    result_index_heap.Add(new HeapItem(i, d));
                    result_index_heap.Sort((HeapItem a, HeapItem b) => Comparer<double>.Default.Compare(b.dist, a.dist)); // sorts in descending order
                    // Dropping index 0 removes the farthest. With numberOfResults 2 and distances
                    // 5, 3, 4: [5,3] becomes [5,4,3], then [4,3].
                    if (result_index_heap.Count > numberOfResults)
                    {
                        result_index_heap.RemoveAt(0);
                    }
                }
            }

            List<T> resultList = new List<T>();
            List<double> disList = new List<double>();

            // Walking backwards outputs the nearest first; with fewer items than numberOfResults,
            // every item is returned.
            for (int i = result_index_heap.Count - 1; i > -1; i--)
            {
                resultList.Add(items[result_index_heap[i].index]);
                disList.Add(result_index_heap[i].dist);
            }

            results = resultList.ToArray();
            distances = disList.ToArray();
        }

        /// <summary>
        /// Pairs an item's array index with its distance to the target.
        /// </summary>
        class HeapItem
        {
            public int index;
            public double dist;

            public HeapItem(int index, double dist)
            {
                this.index = index;
                this.dist = dist;
            }

            public static bool operator <(HeapItem h1, HeapItem h2)
            {
                return h1.dist < h2.dist;
            }

            public static bool operator >(HeapItem h1, HeapItem h2)
            {
                return h1.dist > h2.dist;
            }
        }
    }

    public struct NodeStruct
    {
        /// <summary>
        /// The level of the node on the tree.
        /// </summary>
        public int level;

        /// <summary> 
        /// The index of the node in the original list.
        /// </summary>
        public int index;
        public double radius;

        public NodeStruct(int arg_level, int arg_index, double arg_radius)
        {
            level = arg_level;
            index = arg_index;
            radius = arg_radius;
        }
    }
}
