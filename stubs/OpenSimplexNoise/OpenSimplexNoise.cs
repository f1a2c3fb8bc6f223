// Replacement for the OpenSimplexNoise class (not served), written from its callers: seeded 4-D simplex noise
// (the 4th axis is time) and the project's EvaluateFractalNoiseBlender, fractal noise with scale, details
// (octaves, the fraction blending in the last one) and roughness (gain per octave), in [0, 1] or the given interval.
using System;
using Rhino.Geometry;

public class OpenSimplexNoise
{
    readonly int seed;

    public OpenSimplexNoise(int seed) { this.seed = seed; }

    public double EvaluateFractalNoiseBlender(Point3d p, double scale, double time, double details, double roughness, Interval interval)
    {
        return interval.ParameterAt(EvaluateFractalNoiseBlender(p, scale, time, details, roughness));
    }

    public double EvaluateFractalNoiseBlender(Point3d p, double scale, double time, double details, double roughness)
    {
        details = Math.Max(0, Math.Min(15, details));
        double x = p.X * scale, y = p.Y * scale, z = p.Z * scale, w = time;
        double sum = 0, amp = 1, maxAmp = 0, f = 1;
        int n = (int)details;
        for (int i = 0; i <= n; i++)
        {
            sum += Evaluate(x * f, y * f, z * f, w * f) * amp;
            maxAmp += amp;
            amp *= Math.Max(0, Math.Min(1, roughness));
            f *= 2;
        }
        double rest = details - n, value = sum / maxAmp;
        if (rest > 0)
        {
            double more = (sum + Evaluate(x * f, y * f, z * f, w * f) * amp) / (maxAmp + amp);
            value = (1 - rest) * value + rest * more;
        }
        return Math.Max(0, Math.Min(1, 0.5 * value + 0.5));
    }

    // 4-D simplex noise in about [-1, 1].
    double Evaluate(double x, double y, double z, double w)
    {
        double F4 = (Math.Sqrt(5) - 1) / 4, G4 = (5 - Math.Sqrt(5)) / 20;
        double s = (x + y + z + w) * F4;
        int[] c0 = { (int)Math.Floor(x + s), (int)Math.Floor(y + s), (int)Math.Floor(z + s), (int)Math.Floor(w + s) };
        double t = (c0[0] + c0[1] + c0[2] + c0[3]) * G4;
        double[] d0 = { x - c0[0] + t, y - c0[1] + t, z - c0[2] + t, w - c0[3] + t };
        // Rank of each axis among the four offsets fixes the path from corner 0 to corner 4.
        int[] rank = new int[4];
        for (int a = 0; a < 4; a++)
            for (int b = a + 1; b < 4; b++)
                if (d0[a] > d0[b]) rank[a]++; else rank[b]++;
        double n = 0;
        for (int c = 0; c < 5; c++)
        {
            int[] o = new int[4];
            double[] d = new double[4];
            double a = 0.6;
            for (int k = 0; k < 4; k++)
            {
                o[k] = rank[k] >= 4 - c ? 1 : 0;
                d[k] = d0[k] - o[k] + c * G4;
                a -= d[k] * d[k];
            }
            if (a > 0) n += a * a * a * a * Grad(Hash(c0[0] + o[0], c0[1] + o[1], c0[2] + o[2], c0[3] + o[3]), d);
        }
        return 27 * n;
    }

    int Hash(int x, int y, int z, int w)
    {
        unchecked
        {
            int h = seed ^ x * 73856093 ^ y * 19349663 ^ z * 83492791 ^ w * 50331653;
            h ^= (int)((uint)h >> 16); h *= 0x7feb352d;
            h ^= (int)((uint)h >> 15); h *= (int)0x846ca68b;
            return h ^ (int)((uint)h >> 16);
        }
    }

    // Dot product with one of the 32 edge directions of the 4-D cube (one zero axis, three ±1).
    static double Grad(int h, double[] d)
    {
        int zero = (h >> 3) & 3;
        double sum = 0;
        for (int k = 0, bit = 0; k < 4; k++)
        {
            if (k == zero) continue;
            sum += ((h >> bit++) & 1) == 0 ? d[k] : -d[k];
        }
        return sum;
    }
}
