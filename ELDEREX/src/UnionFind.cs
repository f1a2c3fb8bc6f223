/*
 * Disjoint-set structure over the integers 0 to size−1. Find returns a set's root and flattens the
 * path it walks, and Union hangs the lower-rank root under the higher one.
 */
namespace ELDEREX;

public class UnionFind
{
    private int[] parent;
    private int[] rank;

    public UnionFind(int size)
    {
        parent = new int[size];
        rank = new int[size];

        for (int i = 0; i < size; i++)
        {
            parent[i] = i;
            rank[i] = 0;
        }
    }

    public int Find(int x)
    {
        if (parent[x] != x)
        {
            parent[x] = Find(parent[x]);
        }
        return parent[x];
    }

    public void Union(int x, int y)
    {
        int rootX = Find(x);
        int rootY = Find(y);

        if (rootX == rootY) return;

        if (rank[rootX] < rank[rootY])
        {
            parent[rootX] = rootY;
        }
        else if (rank[rootX] > rank[rootY])
        {
            parent[rootY] = rootX;
        }
        else
        {
            // With equal ranks the merged tree grows one level, so the rank rises.
            parent[rootY] = rootX;
            rank[rootX]++;
        }
    }
}
