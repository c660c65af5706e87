/*
 * Finds shortest paths on a square grid by breadth-first search, where a cell is blocked when its
 * Wall entry is active or it lies outside the grid. The constructor allocates one vertex per cell,
 * a parent table and a queue that every search reuses, and each search clears the visited flags
 * first. Walls are read from a flat array indexed x + y * GridSize, and the returned path uses the
 * same indexing.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pathfinding {
    private int GridSize;
    private Queue<vertex> Q; 
    private vertex[,] parents;
    private vertex[,] verts;
    private vertex dir;
    private vertex source;

    public Pathfinding(int gridsize) {
        this.GridSize = gridsize;
        parents = new vertex[GridSize, GridSize];
        verts = new vertex[GridSize, GridSize];
        Q = new Queue<vertex>(GridSize*GridSize);
        dir = new vertex();
        for (int i = 0; i < GridSize; i++) {
            for (int j = 0; j < GridSize; j++) {
                verts[i, j] = new vertex(i, j);
            }
        }
    }

    /// <summary>
    /// Returns the path as a stack of flat cell indices that pops from the step after start through
    /// end, or an empty stack when end was never reached.
    /// </summary>
    public Stack<int> BreadthFirstPathfinding(LevelGenerator.Wall[] grid, vertex start, vertex end) {
        Q.Clear();
        for (int i = 0; i < GridSize; i++) {
            for (int j = 0; j < GridSize; j++) {
                verts[i, j].visited = false;
            }
        }
        start.visited = true;
        Q.Enqueue(start);
        dir.x = start.x;
        dir.y = start.y;
        // The search stops once end reaches the front of the queue; != compares coordinates, not
        // references.
        while (Q.Count != 0 && Q.Peek() != end) {
            source = Q.Peek();
            // Neighbours are tried in the order up, down, left, right by stepping the shared dir
            // vertex: from (5, 5) it moves to (5, 6), then y -= 2 gives (5, 4), then x--, y++
            // gives (4, 5), then x += 2 gives (6, 5).
            dir.x = Q.Peek().x;
            dir.y = Q.Peek().y + 1;
            Q.Dequeue();
            if (!isWall(grid, dir) && !verts[dir.x, dir.y].visited) {
                Q.Enqueue(verts[dir.x, dir.y]);
                verts[dir.x, dir.y].visited = true;
                parents[dir.x, dir.y] = source;
            }
            dir.y -= 2;
            if (!isWall(grid, dir) && !verts[dir.x, dir.y].visited) {
                Q.Enqueue(verts[dir.x, dir.y]);
                verts[dir.x, dir.y].visited = true;
                parents[dir.x, dir.y] = source;
            }
            dir.x--;
            dir.y++;
            if (!isWall(grid, dir) && !verts[dir.x, dir.y].visited) {
                Q.Enqueue(verts[dir.x, dir.y]);
                verts[dir.x, dir.y].visited = true;
                parents[dir.x, dir.y] = source;
            }
            dir.x += 2;
            if (!isWall(grid, dir) && !verts[dir.x, dir.y].visited) {
                Q.Enqueue(verts[dir.x, dir.y]);
                verts[dir.x, dir.y].visited = true;
                parents[dir.x, dir.y] = source;
            }
        }
        Stack<int> ret = new Stack<int>();
        if (verts[end.x, end.y].visited) {
            vertex temp = end;
            while (temp != start) {
                // Walking parent links back from end pushes end first, so popping yields the path
                // in travel order and start itself is left out.
                ret.Push(temp.x + temp.y * GridSize);
                temp = parents[temp.x, temp.y];
            }
        }
        return ret;
    }

    /// <summary>
    /// Coordinates one step past either edge count as walls, which keeps the neighbour lookups
    /// inside the verts array.
    /// </summary>
    private bool isWall(LevelGenerator.Wall[] image, vertex P) {
        if (P.x < 0 || P.x == GridSize || P.y < 0 || P.y == GridSize)
            return true;
        return image[P.x + P.y * GridSize].Active;
    }

    public class vertex {
        public int x, y;
        public bool visited;

        public vertex() {
            x = 0;
            y = 0;
            visited = false;
        }

        public vertex(int X, int Y) {
            this.x = X;
            this.y = Y;
            visited = false;
        }

        public vertex(vertex other) {
            this.x = other.x;
            this.y = other.y;
            visited = other.visited;
        }

        public override bool Equals(object obj) {
            return this == (vertex)obj;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
        
        public override string ToString() {
            return "("+x+", "+y+")";
        }

        public static bool operator ==(vertex a, vertex b) {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(vertex a, vertex b) {
            return !(a == b);
        }
    }
}
