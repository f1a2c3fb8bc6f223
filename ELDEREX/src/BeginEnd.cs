using System;
using System.Collections.Generic;
using System.Linq;

namespace ELDEREX
{
    /// <summary>
    /// The class "BeginEnd" represents a segment in a 3D space and contains the starting and ending waypoints.
    /// </summary>
    public class BeginEnd
    {

        /// <summary>
        /// Ordered vertex indices along the path. The first and last entries are the ends that
        /// Merge compares.
        /// </summary>
        public List<int> waypoints;

        /// <summary>
        /// Constructor that takes A and B as params
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        public BeginEnd(int a, int b)
        {
            this.waypoints = new List<int>() { a, b };
        }


        /// <summary>
        /// Constructor that takes segment as gpram
        /// </summary>
        /// <param name="segment"></param>
        public BeginEnd(BeginEnd segment)
        {
            // Copies the list, so changing the new segment does not change the source segment.
            this.waypoints = new List<int>(segment.waypoints);
        }



        /// <summary>
        /// Checks if the given index A is contained in the object's index list
        /// </summary>
        /// <param name="A">Index to check.</param>
        /// <returns>True if the index A is contained in the list, False otherwise.</returns>
        public bool ContainA(int A, ref int pt1)
        {
            bool res = false;

            for (int i = 0; i < waypoints.Count; i++)
            {
                if (waypoints[i] == A)
                {
                    pt1 = i;
                    res = true;
                    break;
                }
            }

            return res;
        }


        /// <summary>
        /// Merges a trajectory if one of the end is the same index.
        /// Returns false if not applicable, true if applied
        /// </summary>
        /// <param name="segment"></param>
        /// <returns></returns>
        public bool Merge(BeginEnd segment)
        {
            bool res = false;

            // version if the begin is the same as the end
            if (this.waypoints[0] == segment.waypoints.Last())
            {
                this.waypoints.Insert(0, segment.waypoints[0]);
                res = true;
            }
            // version if the end is the same as the begin
            else if (this.waypoints.Last() == segment.waypoints[0])
            {
                // Only segment.waypoints[1] is appended, so a segment with more than two waypoints
                // adds just its second point.
                this.waypoints.Add(segment.waypoints[1]);
                res = true;
            }
            return res;
        }
    }


}
