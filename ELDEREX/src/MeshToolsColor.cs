/*
 * Turns per-vertex stretch values into vertex colors on a copy of the mesh, leaving the input
 * untouched; ColorTools supplies the mapping from value to color.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using MathNet.Numerics;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace ELDEREX
{
    public static class MeshToolsColor
    {
        //4 Deformation Evaluation
        public static Mesh ColorMeshDeformation(Mesh mesh, List<double> lst_valuesOfStrech, int scheme, bool ratio, double neutralMin = 0.95,
  double neutralMax = 1.05,
  double maxCompression = 0.6,
  double maxElongation = 1.5)
        {
            Mesh newMesh = mesh.DuplicateMesh();
            newMesh.VertexColors.Clear();
            Color[] colors;
            if (lst_valuesOfStrech.Count >= mesh.Vertices.Count)
            {
                colors = new Color[newMesh.Vertices.Count];
                // Colors are written only when there is exactly one value per vertex; with too few
                // or too many, the copy comes back with its colors cleared.
                if (lst_valuesOfStrech.Count != mesh.Vertices.Count)
                    return newMesh;

                for (int i = 0; i < newMesh.Vertices.Count; i++)
                {
                    double val = lst_valuesOfStrech[i];

                    // 백분율 값(예: 50, 100, 150)을 비율(0.5, 1, 1.5)로 변환
                    if (!ratio)
                    {
                        // A percentage becomes a ratio, as 150 gives ((150 - 100) / 100) + 1 =
                        // 1.5, so neutralMin and neutralMax stay in ratio units either way.
                        val = ((lst_valuesOfStrech[i] - 100) / 100) + 1;
                    }
                    switch (scheme)
                    {
                        case 0:
                            colors[i] = ColorTools.GetDeformationColorBlueGreenRed(val, neutralMin, neutralMax);
                            break;

                        case 1:
                            // Only scheme 1 uses maxCompression and maxElongation; scheme 0 and
                            // any other value map with the neutral band alone.
                            colors[i] = ColorTools.GetDeformationBlueWhiteRedColor(val, neutralMin, neutralMax, maxCompression, maxElongation);
                            break;
                        default:
                            colors[i] = ColorTools.GetDeformationColorBlueGreenRed(val, neutralMin, neutralMax);

                            break;
                    }
                }

                newMesh.VertexColors.AppendColors(colors);
            }

            return newMesh;
        }
    }

}
