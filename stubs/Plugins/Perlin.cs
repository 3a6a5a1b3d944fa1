// Stand-in for the Perlin noise script package the game used (class Perlin): deterministic 3D
// gradient noise, written from its callers (IMController's aim wobble calls Noise(x, y, z)).
// The permutation table is shuffled from a fixed seed, so every run and every instance gives the
// same values. The result is continuous, 0 at integer lattice points and within [-1, 1].
using System;

public class Perlin
{
    const int Size = 256;
    const uint Seed = 0x5EEDu;

    // 12 gradient directions: the midpoints of a cube's edges.
    static readonly int[,] s_Gradients =
    {
        { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
        { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
        { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 },
    };

    // Permutation of 0..255 repeated once, so lookups of p[p[x] + y] + z never wrap.
    readonly int[] m_Perm = new int[Size * 2];

    public Perlin()
    {
        int[] p = new int[Size];
        for (int i = 0; i < Size; i++) p[i] = i;
        // Fisher-Yates shuffle driven by a fixed-seed xorshift generator (not System.Random, so
        // the table does not depend on the runtime's generator).
        uint state = Seed;
        for (int i = Size - 1; i > 0; i--)
        {
            state ^= state << 13; state ^= state >> 17; state ^= state << 5;
            int j = (int)(state % (uint)(i + 1));
            int t = p[i]; p[i] = p[j]; p[j] = t;
        }
        for (int i = 0; i < Size * 2; i++) m_Perm[i] = p[i & (Size - 1)];
    }

    public float Noise(float x, float y, float z)
    {
        double fx = Math.Floor(x), fy = Math.Floor(y), fz = Math.Floor(z);
        int xi = (int)((long)fx & (Size - 1)), yi = (int)((long)fy & (Size - 1)), zi = (int)((long)fz & (Size - 1));
        double dx = x - fx, dy = y - fy, dz = z - fz;
        double u = Fade(dx), v = Fade(dy), w = Fade(dz);

        int[] p = m_Perm;
        int a = p[xi] + yi, aa = p[a] + zi, ab = p[a + 1] + zi;
        int b = p[xi + 1] + yi, ba = p[b] + zi, bb = p[b + 1] + zi;

        double x00 = Lerp(u, Grad(p[aa], dx, dy, dz), Grad(p[ba], dx - 1, dy, dz));
        double x10 = Lerp(u, Grad(p[ab], dx, dy - 1, dz), Grad(p[bb], dx - 1, dy - 1, dz));
        double x01 = Lerp(u, Grad(p[aa + 1], dx, dy, dz - 1), Grad(p[ba + 1], dx - 1, dy, dz - 1));
        double x11 = Lerp(u, Grad(p[ab + 1], dx, dy - 1, dz - 1), Grad(p[bb + 1], dx - 1, dy - 1, dz - 1));
        double r = Lerp(w, Lerp(v, x00, x10), Lerp(v, x01, x11));
        return (float)Math.Max(-1.0, Math.Min(1.0, r));
    }

    // 6t^5 - 15t^4 + 10t^3: first and second derivatives vanish at the lattice, so the noise is smooth.
    static double Fade(double t) { return t * t * t * (t * (t * 6 - 15) + 10); }

    static double Lerp(double t, double a, double b) { return a + t * (b - a); }

    static double Grad(int hash, double x, double y, double z)
    {
        int g = hash % 12;
        return s_Gradients[g, 0] * x + s_Gradients[g, 1] * y + s_Gradients[g, 2] * z;
    }
}
