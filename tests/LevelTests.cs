/*
 * Checks level generation on built scenes and its helper structures. After one frame each of the
 * nine blocks must hold both walls and open cells, items placed on cell centres, and wall and
 * collider meshes that match its wall layout. AssertBuilt and OnCell read cells back through the
 * generator's own lookups, whose round trip the last test checks. Two tests need no scene: one
 * checks the open hash table and the other the breadth-first search.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests {

    /// <summary>
    /// Item type codes read from each item's Interface component; holes are skipped by the
    /// placement checks.
    /// </summary>
    const int Border = 0, Hole = 3;

    [Fact]
    public void StartBuildsNineBlocksFromTheirCoordinates() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        bool[][] walls = Play.Walls(level);
        Vector3[] sideways = { Vector3.left, Vector3.right, Vector3.up, Vector3.down };
        for (int b = 0; b < 9; b++) {
            Assert.Contains(true, walls[b]);
            Assert.Contains(false, walls[b]);
            AssertBuilt(level, b);
            foreach (GameObject item in level.CurrentLevel[b].Items) {
                Vector3 pos = item.transform.position;
                int type = item.GetComponent<Interface>().ItemType;
                // A border item sits half a unit from a wall cell's centre, so a half-unit step in
                // one of the four directions must land exactly on a wall centre.
                if (type == Border)
                    Assert.Contains(sideways, d => OnCell(level, b, pos + d * (level.UnitSize / 2), true));
                else if (type != Hole)
                    Assert.True(OnCell(level, b, pos, false));
            }
        }

        // A second build must give the same walls in every block, so generation is repeatable.
        level = Scene.Build();
        Play.Frames(1);
        Assert.Equal(walls, Play.Walls(level));
    }

    // The wall mesh and the collider of a block agree with its walls, the block's edge counting as
    // open, and it has items. Holes were open when the meshes were made, and are walls after.
    internal static void AssertBuilt(LevelGenerator level, int b) {
        LevelGenerator.LevelBlock block = level.CurrentLevel[b];
        int size = level.GridSize;
        HashSet<int> holes = new HashSet<int>(block.Items.Where(o => o.GetComponent<Interface>().ItemType == Hole)
            .Select(o => level.GetIndexInBlock(o.transform.position, b)));
        // Cells outside the grid and hole cells count as open, so walls on the block edge or
        // beside a hole expose a side.
        bool Wall(int x, int y) => x >= 0 && y >= 0 && x < size && y < size && block.Walls[x + y * size].Active && !holes.Contains(x + y * size);

        int cells = 0, sides = 0;
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                if (Wall(x, y)) {
                    cells++;
                    sides += new[] { Wall(x - 1, y), Wall(x + 1, y), Wall(x, y - 1), Wall(x, y + 1) }.Count(w => !w);
                }
        int[] tris = block.WallFilter.sharedMesh.triangles;
        // Triangles whose first and third index are equal are degenerate and not counted; each
        // wall cell is one quad of two triangles.
        Assert.Equal(2 * cells, Enumerable.Range(0, tris.Length / 3).Count(t => tris[3 * t] != tris[3 * t + 2]));
        // Each exposed side adds six indices. A lone wall cell mid-grid gives cells 1 and sides 4,
        // so 2 mesh triangles and 24 collider indices.
        Assert.Equal(6 * sides, block.WallCollider.sharedMesh.triangles.Length);
        Assert.NotEmpty(block.Items);
    }

    static bool OnCell(LevelGenerator level, int b, Vector3 pos, bool wall) {
        int cell = level.GetIndexInBlock(pos, b);
        Vector3 centre = level.GetPosAtIndex(b, cell);
        // pos must be in block b, on a cell whose activity equals wall, and within about half a
        // thousandth of its centre: an offset of 0.0004 rounds 0.4 to 0 and passes, 0.03 gives 30
        // and fails.
        return level.GetBlockContaining(pos) == b && level.CurrentLevel[b].Walls[cell].Active == wall
            && Mathf.RoundToInt((centre.x - pos.x) * 1000) == 0 && Mathf.RoundToInt((centre.y - pos.y) * 1000) == 0;
    }

    [Fact]
    public void OpenHashTableIsASetOfBuckets() {
        OpenHashTableInt table = new OpenHashTableInt();
        Assert.True(table.insert(5));
        Assert.False(table.insert(5));
        Assert.True(table.insert(-5));
        // Negative values wrap: -5 modulo the default size 101 is bucket 96.
        Assert.Contains(-5, table[96]);
        Assert.Equal(2, table.Count());
        Assert.Equal(101, table.TableSize());

        table.Clear();
        Assert.Equal(0, table.Count());
        Assert.DoesNotContain(5, table[5]);
        Assert.True(table.insert(-5));
        Assert.Contains(-5, table[96]);
        // Resizing rehashes the entries: -5 modulo 7 is bucket 2, and it still counts as a
        // duplicate.
        table.SetSize(7);
        Assert.Contains(-5, table[2]);
        Assert.False(table.insert(-5));
        Assert.Equal(1, table.Count());
        Assert.Equal(7, table.TableSize());
    }

    [Fact]
    public void PathfindingFindsTheShortestWayRoundAWall() {
        // 4 by 4, open but for a wall at x = 1 from y = 0 to 2.
        LevelGenerator.Wall[] grid = Enumerable.Range(0, 16).Select(i => new LevelGenerator.Wall { Active = i % 4 == 1 && i < 12 }).ToArray();
        Pathfinding pathfinding = new Pathfinding(4);
        Stack<int> path = pathfinding.BreadthFirstPathfinding(grid, new Pathfinding.vertex(0, 0), new Pathfinding.vertex(2, 0));
        // Indices are x + 4y; popping gives every step after the start up to the target, along
        // column 0 to row 3, across to x = 2, then back to row 0.
        Assert.Equal(new[] { 4, 8, 12, 13, 14, 10, 6, 2 }, path.ToArray());

        grid[13].Active = true;
        // Cell 13 was the only open cell in column 1, so no path remains and the stack comes back
        // empty.
        Assert.Empty(pathfinding.BreadthFirstPathfinding(grid, new Pathfinding.vertex(0, 0), new Pathfinding.vertex(2, 0)));
    }

    [Fact]
    public void LookupsGiveBackTheBlockAndCellOfEachPosition() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        for (int b = 0; b < 9; b++)
            for (int cell = 0; cell < level.GridSize * level.GridSize; cell++) {
                Vector3 pos = level.GetPosAtIndex(b, cell);
                Assert.Equal(b, level.GetBlockContaining(pos));
                Assert.Equal(cell, level.GetIndexInBlock(pos, b));
            }
    }
}
