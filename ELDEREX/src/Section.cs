using System.Collections.Generic;
using System;

namespace ELDEREX
{
    /// <summary>
    /// Represents a section of coordinates defined by lists of values.
    /// </summary>
    public class Section
    {
        /// <summary>
        /// Lateral coordinates of the section.
        /// </summary>
        public List<double> x_section;
        
        /// <summary>
        /// Height coordinates of the section.
        /// </summary>
        public List<double> z_section;
        
        /// <summary>
        /// The calculated height of the section based on the vertical span.
        /// </summary>
        public double heigth_section;

        /// <summary>
        /// Initializes a new instance of the <see cref="Section"/> class.
        /// </summary>
        /// <param name="LateralCoordinates">A list of lateral coordinate values.</param>
        /// <param name="HeightCoordinates">A list of height coordinate values.</param>
        /// <exception cref="ArgumentException">
        /// Thrown when the number of lateral coordinates does not match the number of height coordinates,
        /// or when the section height is determined to be zero.
        /// </exception>
        public Section(List<double> LateralCoordinates, List<double> HeightCoordinates)
        {
            // Both lists are read pairwise as (x, z) points, so their lengths must match.
            if (LateralCoordinates.Count != HeightCoordinates.Count)
            {
                throw new ArgumentException("There are not the same number of values in LateralCoordinates and HeightCoordinate for the component Envelop Lines");
            }
            if (LateralCoordinates.Count != 0)
            {
                // Copies are taken so later edits to the caller's lists do not change the section.
                x_section = new List<double>(LateralCoordinates);
                z_section = new List<double>(HeightCoordinates);
                // The span between the first and last points sets the scale; if it has no vertical
                // extent, the horizontal span is used instead.
                heigth_section = Math.Abs(z_section[0] - z_section[z_section.Count - 1]);
                if (heigth_section <= 0.000001)
                {
                    heigth_section = Math.Abs(x_section[0] - x_section[x_section.Count - 1]);
                    if (heigth_section <= 0.000001)
                    {
                        throw new ArgumentException("The height (HeigthCoordinates) coordinates of section between first and last point is zero X and Z");
                    }
                }
            }
            else
            {
                // With no coordinates, a default half circle of radius 1 is built from 6 points at
                // angles from -90° to +90° in 36° steps, running from (0,-1) to (0,1).
                x_section = new List<double>();
                z_section = new List<double>();
                heigth_section = 1.0;
                double angle = 0.0;
                for (int k = 0, kMax = 6; k < kMax; k++)
                {
                    angle = Math.PI * (((double)k) / (kMax - 1) - 0.5);
                    x_section.Add(Math.Cos(angle));
                    z_section.Add(Math.Sin(angle));
                };
            }
        }

    }
}
