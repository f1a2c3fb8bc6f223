using Rhino;
using Clipper2Lib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    /// <summary>
    /// Grows strands from BasePoints and builds one ribbon mesh with two vertices per
    /// cross-section, plus one centre line per strand.
    /// </summary>
    public class FurGenerator
    {
        // Parámetros de entrada
        public System.Func<double, double> SideSize;
        public List<Point3d> BasePoints { get; set; }
        public Func<Point3d, Vector3d> NormalField { get; set; }
        public Func<Point3d, double> BaseWidth { get; set; }  // Ancho en la base de cada pelo
        public int Segments { get; set; }
        public double GravityBendingFactor { get; set; }
        public Func<Point3d, Vector3d> WindField { get; set; }
        public double CurlFactor { get; set; }  // Para añadir curvatura en espiral
        public double LengthVariation { get; set; }  // Variación aleatoria en longitud (0-1)
        public Func<Point3d, double> LengthScalarField { get; set; }

        public FurGenerator(Func<double, double> _sideSize,Func<Point3d, Vector3d> _windField,Func<Point3d, double> _sf_length,Func<Point3d, double> _sf_width,Func<Point3d, Vector3d> _normalVectorField)
        {
            SideSize = _sideSize;
            WindField = _windField;
            LengthScalarField = _sf_length;
            NormalField = _normalVectorField;
            BasePoints = new List<Point3d>();
            BaseWidth = _sf_width;
            Segments = 4;
            GravityBendingFactor = 0.05;
            CurlFactor = 0.0;
            LengthVariation = 0.0;
        }
        private double GetWidthAt(double t)
        {
            if (SideSize!= null)
            {
                return SideSize(t);
            }
            else
            {
                // Without a SideSize function the width falls linearly from full at the root to
                // zero at the tip, so the last two ribbon vertices coincide.
                return (1 - t);
            }
        }
        public (Mesh mesh, List<Polyline> centerlines) GenerateFur()
        {
            Mesh mesh = new Mesh();//crear un objeto mesh vacío
            List<Polyline> centerlines = new List<Polyline>();//crear un objeto lista vacío

            // Generador de números aleatorios con semilla fija para reproducibilidad
            Random rand = new Random(42);

            foreach (Point3d basePoint in BasePoints)
            {//para cada punto base del pelo
                // NormalField, LengthScalarField and BaseWidth are called without a null check and
                // must be set before GenerateFur.
                Vector3d baseNormal = NormalField(basePoint);//crear un objeto vector3d a partir del campo de normales
                baseNormal.Unitize();//normalizar el vector normal

                // Crear tangente inicial aleatoria pero perpendicular a la normal
                Vector3d tangent = Vector3d.CrossProduct(baseNormal, Vector3d.XAxis);//crear un objeto vector3d perpendicular a la normal

                // Crossing with X gives a near-zero vector when the normal lies along X, so Y is
                // used in that case.
                if (tangent.Length < 0.001)
                    tangent = Vector3d.CrossProduct(baseNormal, Vector3d.YAxis);

                tangent.Unitize();//normalizar el vector tangente
                tangent.Rotate(rand.NextDouble() * Math.PI * 2, baseNormal);//rotar el vector tangente aleatoriamente

                // Variación aleatoria en longitud para este pelo
                double lengthMultiplier = 1.0 + (rand.NextDouble() * 2 - 1) * LengthVariation;
                // The strand's total length is split evenly, so a length field of 10 with Segments
                // = 4 and no variation gives segments of 2.5; Segments must be above zero or this
                // divides by zero.
                double segmentLength = LengthScalarField(basePoint) * lengthMultiplier / Segments;

                // Puntos y frames para el pelo
                Point3d[] points = new Point3d[Segments + 1];//crear un array de puntos 3d del tamaño de los segmentos + 1
                points[0] = basePoint;//asignar el punto base al primer punto

                Vector3d currentNormal = baseNormal;//asignar la normal base a la actual
                Vector3d currentTangent = tangent;//asignar la tangente a la actual

                // Generar puntos a lo largo del pelo
                for (int i = 1; i <= Segments; i++)
                {
                    double t = (double)i / Segments;  // parámetro de 0 a 1
                    Point3d prevPoint = points[i - 1];//crear un objeto point3d a partir del punto anterior

                    // Base: dirección sigue normal
                    Vector3d baseDirection = currentNormal * segmentLength;

                    // Influencia del viento (creciente con t)
                    Vector3d windInfluence = Vector3d.Zero;
                    if (WindField != null)
                    {
                        Vector3d wind = WindField(prevPoint);//crear un objeto vector3d a partir del campo de viento
                        // The wind term is scaled by segmentLength twice and by t squared, so its
                        // pull on the direction grows quadratically toward the tip; with t = 0.5
                        // it has a quarter of the tip's weight.
                        windInfluence = GravityBendingFactor * wind * segmentLength * (t * t) * segmentLength;//hacer curvatura cuadrática
                    }

                    // Combinar influencias
                    Vector3d combinedDirection = baseDirection + windInfluence;//crear un objeto vector3d a partir de la dirección base y la influencia del viento
                    combinedDirection.Unitize();

                    // Nuevo punto
                    points[i] = prevPoint + combinedDirection * segmentLength;
                    // The next segment grows from the bent direction, so bending accumulates along
                    // the strand.
                    currentNormal = combinedDirection;
                }

                // Guardar polilínea como línea central del pelo
                centerlines.Add(new Polyline(points));

                // Índice del primer vértice de este pelo
                int currentVertexCount = mesh.Vertices.Count;

                // Generar mesh (cintas) a partir de la polilínea
                double baseW = BaseWidth(basePoint);

                for (int i = 0; i <= Segments; i++)
                {
                    double t = (double)i / Segments;

                    // Ancho decresciente hacia punta del pelo
                    double width =  baseW * GetWidthAt(t);  // ancho máx * sf

                    // Determinar dirección para calcular lateral vector
                    Vector3d segmentDir;
                    // The last point has no following point, so it reuses the direction of the
                    // final segment.
                    if (i < Segments)
                        segmentDir = points[i + 1] - points[i];
                    else
                        segmentDir = points[i] - points[i - 1];
                    segmentDir.Unitize();

                    // Para proyectar en dirección perpendicular

                    Vector3d lateral = currentTangent - segmentDir * (currentTangent * segmentDir);

                    // When the tangent runs almost along the segment the projection collapses; a
                    // cross product with Z, then X, supplies some perpendicular instead.
                    if (lateral.Length < 0.001)
                    {
                        lateral = Vector3d.CrossProduct(segmentDir, Vector3d.ZAxis);
                        if (lateral.Length < 0.001)
                            lateral = Vector3d.CrossProduct(segmentDir, Vector3d.XAxis);
                    }

                    lateral.Unitize();

                    // Puntos de la cinta
                    Point3d p1 = points[i] - lateral * (width * 0.5);
                    Point3d p2 = points[i] + lateral * (width * 0.5);

                    // Opcional: aplicar curvatura lateral (como espiral)
                    if (CurlFactor > 0)
                    {
                        double curlAngle = CurlFactor * t * (Math.PI * 2);
                        // Both p1 and p2 are rotated about the segment axis through the centre point, so
                        // the ribbon twists by CurlFactor full turns at the tip.
                        p1.Transform(Transform.Rotation(curlAngle, segmentDir, points[i]));
                        p2.Transform(Transform.Rotation(curlAngle, segmentDir, points[i]));
                    }

                    mesh.Vertices.Add(p1);//añadir el punto al mesh
                    mesh.Vertices.Add(p2);//añadir el punto al mesh
                    mesh.TextureCoordinates.Add(0.0f, (float)t);//añadir la coordenada de textura al punto
                    mesh.TextureCoordinates.Add(1.0f, (float)t);//añadir la coordenada de textura al punto
                }

                // Generar caras (cuadriláteros) para este pelo
                for (int i = 0; i < Segments; i++)
                {
                    // Each cross-section adds two vertices, so section i of this strand starts at
                    // currentVertexCount + 2i and the quad joins it to section i + 1.
                    int vIndex = currentVertexCount + i * 2;//crear un objeto entero a partir del índice del vértice
                    mesh.Faces.AddFace(vIndex, vIndex + 1, vIndex + 3, vIndex + 2);
                }
            }//Hasta acabar de generar todos los cabellos

            // Calcular normales para iluminación correcta
            mesh.Normals.ComputeNormals();
            mesh.Compact();

            return (mesh, centerlines);
        }
    }
}
