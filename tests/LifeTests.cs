/*
 * Steps built scenes frame by frame to check gameplay. Enemies must chase the character before and
 * after a block shift, and photons must bounce and be collected. Slow death and freeing objects
 * must end the game, and the materials must animate. Output captures console text during a run so
 * that Lines can compare the end-of-game messages.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LifeTests {

    const int PhotonItem = 1;

    [Fact]
    public void EnemiesWalkTowardTheCharacterBeforeAndAfterAShift() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        int size = level.GridSize;
        Pathfinding pathfinding = new Pathfinding(size);
        LevelGenerator.Wall[] walls = level.CurrentLevel[4].Walls;
        // Maps a position to its cell index inside whichever block contains it.
        Func<Vector3, int> cell = pos => level.GetIndexInBlock(pos, level.GetBlockContaining(pos));
        // Reads the walls variable at each call, so reassigning walls later makes steps use the
        // new block; an unreachable cell gives an empty path, hence 0.
        Func<int, int, int> steps = (from, to) => pathfinding.BreadthFirstPathfinding(walls,
            new Pathfinding.vertex(from % size, from / size), new Pathfinding.vertex(to % size, to / size)).Count;
        // The character stands still on an open cell ten steps or more from an enemy of its block.
        EnemyMovement enemy = null;
        int start = 0, target = 0;
        foreach (EnemyMovement e in level.CurrentLevel[4].Enemies) {
            start = cell(e.transform.position);
            // FirstOrDefault returns 0 when no cell qualifies, so 0 means none found and cell 0 is
            // never taken as a target.
            target = Enumerable.Range(0, size * size).FirstOrDefault(c => !walls[c].Active && steps(start, c) >= 10);
            if (target != 0) { enemy = e; break; }
        }
        Assert.NotNull(enemy);
        level.Character.position = level.GetPosAtIndex(4, target);
        Play.Frames(60);
        int near = steps(cell(enemy.transform.position), target);
        // After 60 frames the enemy must be at least three steps closer without having reached the
        // character.
        Assert.InRange(near, 1, steps(start, target) - 3);

        // The block moves one slot away from the character's side, the character and the enemy
        // with it; then the character stands on the enemy's first cell, so that only a new path
        // leads there.
        bool right = level.Character.position.x > 0;
        // Right of x = 0 the left arrow is held for one frame and the enemy's block should end in
        // slot 3; otherwise the right arrow and slot 5.
        Play.Hold(right ? KeyCode.LeftArrow : KeyCode.RightArrow);
        Play.Frames(1);
        Play.Hold();
        Play.Frames(40);
        int block = right ? 3 : 5;
        Assert.Equal(block, level.GetBlockContaining(enemy.transform.position));
        walls = level.CurrentLevel[block].Walls;
        // start is block-relative, so this is the same cell in the shifted block, whose walls
        // steps now reads.
        level.Character.position = level.GetPosAtIndex(block, start);
        Play.Frames(1);
        int away = steps(cell(enemy.transform.position), start);
        Play.Frames(60);
        Assert.InRange(steps(cell(enemy.transform.position), start), 0, away - 3);
    }

    [Fact]
    public void PhotonsBounceOffWallsAndRestoreTheCharacter() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        level.Character.position = new Vector3(0, 0, 100);
        int size = level.GridSize;
        LevelGenerator.Wall[] walls = level.CurrentLevel[4].Walls;
        // An open cell with a wall to its right; the photon flies up and right from just below its
        // centre, so it meets that wall.
        int open = Enumerable.Range(0, size * size).First(c => c % size < size - 1 && !walls[c].Active && walls[c + 1].Active);
        GameObject photon = level.CurrentLevel[4].Items.First(o => o.GetComponent<Interface>().ItemType == PhotonItem);
        photon.transform.position = level.GetPosAtIndex(4, open) + new Vector3(0, -0.03f, 0);
        // Left face of that wall, half a unit right of the open cell's centre.
        float wall = level.GetPosAtIndex(4, open).x + level.UnitSize / 2, furthest = float.MinValue;
        for (int i = 0; i < 30; i++) {
            Play.Frames(1);
            furthest = Math.Max(furthest, photon.transform.position.x);
        }
        // The photon gets within 0.06 of the face without crossing it, then ends over 0.1 back, so
        // it bounced.
        Assert.InRange(furthest, wall - 0.06f, wall);
        Assert.True(photon.transform.position.x < furthest - 0.1f);

        int health = level.CharacterInterface.health.health;
        // With InvincibilityTime set to 1, the invincibility from collecting the photon must be
        // over 60 frames later.
        photon.GetComponent<Photon>().InvincibilityTime = 1;
        level.Character.position = photon.transform.position + new Vector3(0.1f, 0, 0);
        Play.Frames(1);
        Assert.Equal(health + 10, level.CharacterInterface.health.health);
        Assert.True(level.CharacterInterface.IsInvincible);
        Assert.False(photon.activeSelf);
        Assert.Contains(photon, LevelGenerator.ItemPool[PhotonItem]);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(),
            t => t.gameObject.name == "PhotonEffect" && t.parent == level.CurrentLevel[4].ItemBox);
        Play.Frames(60);
        Assert.False(level.CharacterInterface.IsInvincible);
    }

    [Fact]
    public void SlowDeathEndsTheGameOnce() {
        LevelGenerator level = Scene.Build();
        // With a delay of 1 and health 2, one point goes after 61 frames and the character can
        // still move; after 60 more, health is 0 and the game ends.
        level.Character.GetComponent<SlowDeath>().DamageDelay = 1;
        level.CharacterInterface.health.health = 2;
        level.Character.position = new Vector3(0, 0, 100);
        string output = Output(() => {
            Play.Frames(61);
            Assert.Equal(1, level.CharacterInterface.health.health);
            Assert.True(level.CharacterMovement.enabled);
            Play.Frames(60);
        });
        Assert.Equal(0, level.CharacterInterface.health.health);
        Assert.False(level.CharacterMovement.enabled);
        Assert.True(level.CharacterInterface.IsInvincible);
        // Once from Debug.Log, once from the GUI box.
        Assert.Equal(new[] { "You survived for 2 seconds!", "You survived for 2 seconds!" }, Lines(output));

        // Dying again after the game has ended must print nothing.
        Assert.Empty(Lines(Output(() => {
            level.CharacterInterface.Die();
            Play.Frames(60);
        })));
    }

    [Fact]
    public void SetFreePoolsItemsAndEndsTheGameForTheCharacter() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        GameObject photon = level.CurrentLevel[4].Items.First(o => o.GetComponent<Interface>().ItemType == PhotonItem);
        EnemyMovement enemy = level.CurrentLevel[4].Enemies.First();
        level.SetFree(photon);
        level.SetFree(enemy.gameObject);
        Assert.False(photon.activeSelf);
        Assert.Same(photon, LevelGenerator.ItemPool[PhotonItem].Peek());
        // Freed objects leave their block, so releasing it does not pool them a second time.
        Assert.DoesNotContain(level.CurrentLevel, b => b.Items.Contains(photon) || b.Items.Contains(enemy.gameObject) || b.Enemies.Contains(enemy));

        string output = Output(() => {
            // Freeing the character counts as a death: "You Died" first, then the survival line
            // twice.
            level.SetFree(level.Character.gameObject);
            Play.Frames(1);
        });
        Assert.Equal(new[] { "You Died", "You survived for 0 seconds!", "You survived for 0 seconds!" }, Lines(output));
        Assert.False(level.CharacterMovement.enabled);
        Assert.True(level.CharacterInterface.IsInvincible);
    }

    [Fact]
    public void FloorAndWallMaterialsAnimate() {
        LevelGenerator level = Scene.Build();
        // Offsets are read between frames, and each must grow along x within one frame.
        Play.Frames(2);
        Material floor = level.CurrentLevel[4].FloorRender.sharedMaterial, wall = level.CurrentLevel[4].WallRender.sharedMaterial;
        float floorOffset = floor.mainTextureOffset.x, wallOffset = wall.mainTextureOffset.x;
        Play.Frames(1);
        Assert.True(floor.mainTextureOffset.x > floorOffset);
        Assert.True(wall.mainTextureOffset.x > wallOffset);
    }

    static string Output(Action run) {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The finally restores the console even when an assertion inside run throws, so later
        // tests still print normally.
        try { run(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    static string[] Lines(string output) {
        // Empty entries are dropped, so a trailing newline adds no blank line and no output gives
        // an empty array.
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }
}
