/*
 * Builds a curve whose consecutive points keep an even spacing: a flat spiral for N = 2, a spiral
 * over the unit sphere for N = 3, or a path on the unit 3-sphere for N = 4. The points go into one
 * flat list of coordinates, and index pairs join each point to the next. set_HyperSpiral first
 * clears state through Reset. It then walks a parameter t from 0 to 1, searching for each point at
 * distance d from the last one, and at the end scales every coordinate by the radius. The
 * GetPoints methods read the flat list back in groups of two, three or four numbers. Use the one
 * that matches the N used to build the curve, and only after at least one point exists.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ELDEREX
{
    public class ND_mesh
    {

        /// <summary>
        /// Dimension of each point and the stride of pnt: point i takes up pnt[i*n] to pnt[i*n + n
        /// - 1].
        /// </summary>
        private int n;
        private List<double> pnt;
        private List<int> s1;
        /// <summary>
        /// Endpoint pairs of segments. set_HyperSpiral first stores point numbers here, then
        /// multiplies them by n so they become offsets into pnt.
        /// </summary>
        private List<int> s2;
        private List<int> s3;
        private List<int> s4;

        private int dbg;



        public ND_mesh()
        {
            Reset(0);
        }



        private void as1(int a0)
        {
            s1.Add(a0);
        }

        //adds a line between two points

        private void as2(int a0, int a1)
        {
            s2.Add(a0);
            s2.Add(a1);
        }


        private void as3(int a0, int a1, int a2)
        {
            s3.Add(a0);
            s3.Add(a1);
            s3.Add(a2);
        }


        private void as4(int a0, int a1, int a2, int a3)
        {
            s4.Add(a0);
            s4.Add(a1);
            s4.Add(a2);
            s4.Add(a3);
        }



        /// <summary>
        /// A negative N keeps the current dimension. Every list is replaced, so earlier points and
        /// segments are lost.
        /// </summary>
        private void Reset(int N)
        {


            dbg = 0;

            if ((N) >= 0)
            {
                n = N;
            }


            pnt = new List<double>();
            s1 = new List<int>();
            s2 = new List<int>();
            s3 = new List<int>();
            s4 = new List<int>();

        }



        //2D spiral
        //(cos(t),sin(t))*t

        //d radial spacing
        //r radius

        public void set_HyperSpiral(int N,double r,double d)
        {

            //kill this mesh and start again

            Reset(N);

            // The walk runs on a unit-radius shape, so the spacing becomes a fraction of r, and
            // the final loop multiplies each coordinate by r. For r = 10 and d = 2 the walk uses
            // 0.2.
            d = d / r;

            int j0;

            // Squared target distance, so the search compares squared distances and needs no
            // square root.
            double td_sq = d * d;


            if (n==2)

            {

                //loop variables

                int c, j1;

                double a, b, h, k, l, m, o, t, ztp, step;


                // The angle b·t reaches 2π/d at t = 1 while the radius t reaches 1, so the radius
                // grows by d each full turn. With d = 0.2 there are five turns 0.2 apart, or 2
                // units once scaled by r = 10.
                double n1 = 1/d;

                //Radial component

                double n2 = Math.PI / (d * d);

                dbg = (int)n2;

                b = 2 * Math.PI * n1;


                // The first point is the centre (0, 0). m and o keep the last accepted point,
                // which the distance test measures from.
                m = 0;
                pnt.Add(m);
                o = 0;
                pnt.Add(o);


                // Starting trial increment for t. Each new point restarts its search from this
                // value.
                step = 0.1 * (1 / n2);

                t = 0;

                c = 0;

                j1 = 1;

                // Each pass searches for the next t whose point lies about d from the last
                // accepted point, stores that point and links it to the previous one, and stops
                // once t passes 1.
                do
                {

                    k = step;


                    // Ten refinements of the increment k. A trial landing farther than d is
                    // undone. A trial landing short after the first pass is undone and repeated
                    // with twice the increment (times 4, then halved), and that pass does not
                    // count. Any other trial is kept. k halves after every counted pass, so t
                    // settles close to the spacing d. Example: if a trial with k = 0.005 falls
                    // short, the pass repeats from the same t with 0.01.
                    for (j0 = 0; j0 < 10; j0++)

                    {

                        //Increment by a step.
                        t = t + k;
                        ztp = b * t;

                        a = t * Math.Cos(ztp);
                        h = (a - m) * (a - m);

                        a = t * Math.Sin(ztp);
                        l = (a - o) * (a - o);

                        // On pass 0 a short trial is kept instead of retried, which starts the
                        // search moving forward.
                        if (j0 != 0 & h + l < td_sq)
                        {

                            j0 = j0 - 1;

                            t = t - k;

                            k = k * 4.0;

                        }

                        else if (h + l > td_sq)
                        { 
                            t = t - k;
                        }

                        k = k * 0.5;

                    }

                    //Check if we can leave
                    if (t > 1)
                        break;
                    
                    // The point is recomputed from the final t and becomes the new reference (m,
                    // o) for the next search.
                    ztp = b * t;

                    m = t * Math.Cos(ztp);

                    pnt.Add(m);

                    o = t * Math.Sin(ztp);

                    pnt.Add(o);

                    //add lines                    
                    as2(c, j1);

                    // c tracks the previous point number and j1 the next one, so segments chain
                    // 0-1, 1-2, 2-3 and so on.
                    c = j1;

                    j1 = j1 + 1;

                } while (true);
            }


            if (n==3)

            {

                //loop variables

                int c, j1;

                double b, h, l, m, o, t, k, step;

                double r0, r3, hp_i, hp_j, hp_jk;


                double n1 = Math.PI / d;

                //Radial component

                double n2 = 4 * Math.PI / (d * d);

                dbg = (int)n2;

                // The point at t is (cos πt, sin πt cos(hp_j t), sin πt sin(hp_j t)). It lies on
                // the unit sphere and runs from (1,0,0) at t = 0 to (-1,0,0) at t = 1.
                hp_i = Math.PI;

                // hp_j = 2π²/d, so the azimuth makes π/d turns while the polar angle πt sweeps π.
                // Each turn therefore moves the polar angle d radians, which sets the spacing
                // between neighbouring turns.
                hp_j = 2 * Math.PI * n1;


                // Start at the pole (1,0,0). m, o and b hold the last accepted point.
                m = 1;
                pnt.Add(m);
                o = 0;
                pnt.Add(o);
                b = 0;
                pnt.Add(b);


                step = 0.1 * (1 / n2);

                t = 0;

                c = 0;

                j1 = 1;

                do
                {

                    k = step;


                    // Same step search as the flat case, with the squared distance summed over
                    // three coordinates.
                    for (j0 = 0; j0 < 10; j0++)

                    {

                        //Increment by a step.
                        t = t + k;

                        r3 = hp_i * t;
                        r0 = hp_j * t;

                        h = Math.Cos(r3) - m;
                        h = h * h;

                        l = Math.Sin(r3) * Math.Cos(r0) - o;
                        l = l * l;

                        hp_jk = Math.Sin(r3) * Math.Sin(r0) - b;
                        hp_jk = hp_jk * hp_jk;


                        if (j0 != 0 & h + l + hp_jk < td_sq)
                        {

                            j0 = j0 - 1;

                            t = t - k;

                            k = k * 4.0;

                        }

                        else if (h + l + hp_jk > td_sq)
                        { 
                            t = t - k;
                        }

                        k = k * 0.5;

                    }

                    //Check if we can leave
                    if (t > 1)
                        break;


                    r3 = hp_i * t;
                    r0 = hp_j * t;


                    m = Math.Cos(r3);

                    pnt.Add(m);

                    o = Math.Sin(r3) * Math.Cos(r0);

                    pnt.Add(o);

                    b = Math.Sin(r3) * Math.Sin(r0);

                    pnt.Add(b);


                    //add lines                    
                    as2(c, j1);

                    c = j1;

                    j1 = j1 + 1;

                } while (true);
            }




            //4D


            if (n == 4)

            {

                //loop variables

                int c, j1;

                double a, b, h, l, m, o, t, k, step;

                double r9, hpp_x, hp_i, hp_j, hp_l, hp_jk, hp_jk2, r8;


                double n1 = Math.PI / d;

                //Radial component

                double n2 = (93.01883004089945 / (4 * d * d * d * d));

                dbg = (int)n2;

                // The point at t uses the angles πt, r8·t and hp_j·t to give (cos, sin·cos,
                // sin·sin·cos, sin·sin·sin) on the unit 3-sphere, starting at (1,0,0,0). r8 = π²/d
                // and hp_j = 2π³/d².
                hp_i = Math.PI;

                r8 = Math.PI * n1;

                hp_j = 2 * Math.PI * n1 * n1;


                m = 1;
                pnt.Add(m);
                o = 0;
                pnt.Add(o);
                b = 0;
                pnt.Add(b);
                a = 0;
                pnt.Add(a);


                step = 0.1 * (1 / n2);

                t = 0;

                c = 0;

                j1 = 1;

                do
                {

                    k = step;


                    for (j0 = 0; j0 < 10; j0++)

                    {

                        //Increment by a step.
                        t = t + k;

                        r9 = hp_i * t;
                        hpp_x = r8 * t;
                        hp_l = hp_j * t;

                        h = Math.Cos(r9) - m;
                        h = h * h;

                        l = Math.Sin(r9) * Math.Cos(hpp_x) - o;
                        l = l * l;

                        hp_jk = Math.Sin(r9) * Math.Sin(hpp_x) * Math.Cos(hp_l) - b;
                        hp_jk = hp_jk * hp_jk;

                        hp_jk2 = Math.Sin(r9) * Math.Sin(hpp_x) * Math.Sin(hp_l) - a;
                        hp_jk2 = hp_jk2 * hp_jk2;


                        if (j0 != 0 & h + l + hp_jk + hp_jk2 < td_sq)
                        {

                            j0 = j0 - 1;

                            t = t - k;

                            k = k * 4.0;

                        }

                        else if (h + l + hp_jk + hp_jk2 > td_sq)
                        { 
                            t = t - k;
                        }

                        k = k * 0.5;

                    }

                    // The increment left by the search carries over, so the next point's search
                    // starts from it instead of from the first step.
                    step = k;

                    //Check if we can leave
                    if (t > 1)
                        break;


                    r9 = hp_i * t;
                    hpp_x = r8 * t;
                    hp_l = hp_j * t;


                    m = Math.Cos(r9);

                    pnt.Add(m);

                    o = Math.Sin(r9) * Math.Cos(hpp_x);

                    pnt.Add(o);

                    b = Math.Sin(r9) * Math.Sin(hpp_x) * Math.Cos(hp_l);

                    pnt.Add(b);

                    a = Math.Sin(r9) * Math.Sin(hpp_x) * Math.Sin(hp_l);

                    pnt.Add(a);


                    //add lines                    
                    as2(c, j1);

                    c = j1;

                    j1 = j1 + 1;

                } while (true);
            }
            // Scales from the unit shape back to radius r.
            for (int iter = 0; iter < pnt.Count; iter++)
            {
                pnt[iter] = pnt[iter]*r;
            }
            for (int iter = 0; iter < s1.Count; iter++)
            {
                s1[iter] = s1[iter] * n;
            }
            // Turns point numbers into offsets into pnt. With n = 3, point 2 starts at pnt[6].
            for (int iter = 0; iter < s2.Count; iter++)
            {
                s2[iter] = s2[iter] * n;
            }
            for (int iter = 0; iter < s3.Count; iter++)
            {
                s3[iter] = s3[iter] * n;
            }
            for (int iter = 0; iter < s4.Count; iter++)
            {
                s4[iter] = s4[iter] * n;
            }
        }
        

        /// <summary>
        /// Reads pnt as (x, y) pairs with z = 0. The first point is always kept. A later point is
        /// kept only if it lies more than tolerance from the last kept point, so runs of near
        /// duplicates collapse. An empty pnt makes pnt[0] throw.
        /// </summary>
        public List<Point3d> GetPoints2D(double tolerance)
        {

            List<Point3d> rPts = new List<Point3d>();

            Point3d ptOld = new Point3d(pnt[0], pnt[1], 0);
            rPts.Add(ptOld);
            // The bound Count - 1 keeps i + 1 inside the list.
            for (int i = 2; i < pnt.Count - 1; i += 2)
            {
                Point3d pt = new Point3d(pnt[i], pnt[i + 1], 0);

                if (pt.DistanceTo(ptOld) > tolerance)
                {
                    rPts.Add(pt);
                    ptOld = pt;
                }
            }

            return rPts;

        }

        public List<Point3d> GetPoints3D(double tolerance)
        {

            List<Point3d> rPts = new List<Point3d>();

            Point3d ptOld = new Point3d(pnt[0], pnt[1], pnt[2]);
            rPts.Add(ptOld);
            // The bound Count - 2 keeps i + 2 inside the list. The filtering is the same as in
            // GetPoints2D.
            for (int i = 3; i < pnt.Count - 2; i += 3)
            {
                Point3d pt = new Point3d(pnt[i], pnt[i + 1], pnt[i+2]);

                if (pt.DistanceTo(ptOld) > tolerance)
                {
                    rPts.Add(pt);
                    ptOld = pt;
                }
            }

            return rPts;

        }

        /// <summary>
        /// Splits each 4D point into a Point3d of the first three coordinates and its fourth value
        /// in a parallel list. Both lists grow together, so their indices match. The tolerance test
        /// uses only the first three coordinates.
        /// </summary>
        public Tuple<List<Point3d>, List<double>> GetPoints4D(double tolerance)
        {

            List<Point3d> rPts = new List<Point3d>();
            List<double> rPto= new List<double>();

            Point3d ptOld = new Point3d(pnt[0], pnt[1], pnt[2]);
            rPts.Add(ptOld);
            rPto.Add(pnt[3]);
            for (int i = 4; i < pnt.Count - 3; i += 4)
            {
                Point3d pt = new Point3d(pnt[i], pnt[i + 1], pnt[i + 2]);

                if (pt.DistanceTo(ptOld) > tolerance)
                {
                    rPts.Add(pt);
                    ptOld = pt;
                    rPto.Add(pnt[i + 3]);

                }
            }

            return new Tuple<List<Point3d>, List<double>>(rPts,rPto);

        }

    }
}
