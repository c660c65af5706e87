/*
 * Checks the player's controls end to end. Each test builds a fresh scene with Scene.Build, holds
 * keys or a mouse position through Play or Engine.Hold, and runs frames. It then reads the
 * character's body, the camera, the rope line renderers, the quit flag or the window of nine
 * blocks. Engine.Reset inside Build clears the static engine state, so no objects or time carry
 * over from one test to the next. The two window tests share Shift, which records the block
 * coordinates and walls, applies a move, lets frames run and compares the result.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ControlTests {

    [Fact]
    public void WasdPushesTheCharacterAndTheCameraFollows() {
        LevelGenerator level = Scene.Build();
        Transform camera = level.CharacterMovement.MyCamera.transform;
        Rigidbody body = level.Character.GetComponent<Rigidbody>();
        Play.Hold(KeyCode.W, KeyCode.D);
        Play.Frames(30);
        Assert.True(body.velocity.x > 9 && body.velocity.y > 9);
        Assert.True(level.Character.position.x > 2 && level.Character.position.y > 2);
        // The camera trails the character at FollowSpeed 0.1, set in Scene, so it lies past 0.5
        // but not beyond the character.
        Assert.InRange(camera.position.x, 0.5f, level.Character.position.x);
        Assert.Equal(-10, camera.position.z, 0.1);

        Play.Hold(KeyCode.A, KeyCode.S);
        Play.Frames(30);
        // Thirty frames of the opposite keys bring both velocity components back to about zero.
        Assert.Equal(0, body.velocity.x, 0.01);
        Assert.Equal(0, body.velocity.y, 0.01);
    }

    [Fact]
    public void MouseMakesPullsWithAndRemovesARope() {
        LevelGenerator level = Scene.Build();
        // This first frame runs each script's Start before any input is given.
        Play.Frames(1);
        // 192 pixels right of the centre is 2.5 units with the camera's orthographic size of 5.
        Engine.Hold(new[] { KeyCode.Mouse0 }, new Vector3(Screen.width / 2 + 192, Screen.height / 2, 0));
        Play.Frames(1);
        LineRenderer rope = Assert.Single(UnityEngine.Object.FindObjectsOfType<LineRenderer>());
        // The rope starts at the character, which is still at the origin.
        Assert.Equal(0, rope.GetPosition(0).x);
        Assert.Equal(2.5f, rope.GetPosition(1).x, 0.01);

        Play.Frames(20);
        // Holding the button keeps that one rope rather than making new ones.
        Assert.Same(rope, Assert.Single(UnityEngine.Object.FindObjectsOfType<LineRenderer>()));
        Assert.True(level.Character.GetComponent<Rigidbody>().velocity.x > 1);
        Assert.True(rope.GetPosition(0).x > 0.1f);

        Play.Hold();
        Play.Frames(1);
        // Releasing the button leaves no active rope in the scene.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<LineRenderer>());
    }

    [Fact]
    public void EscapeQuits() {
        Scene.Build();
        Play.Frames(1);
        Play.Hold(KeyCode.Escape);
        Play.Frames(1);
        Assert.True(Engine.Quitting);
    }

    [Fact]
    public void ArrowKeysShiftTheWindowUpAndDown() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        bool[][] first = Play.Walls(level);
        Shift(level, 0, -1, () => Play.Hold(KeyCode.UpArrow));
        Assert.Equal(level.GridSize * level.UnitSize, level.Character.position.y, 0.001);
        Shift(level, 0, 1, () => Play.Hold(KeyCode.DownArrow));
        Assert.Equal(first, Play.Walls(level));
    }

    [Fact]
    public void CrossingAnEdgeShiftsTheWindowSideways() {
        LevelGenerator level = Scene.Build();
        Play.Frames(1);
        bool[][] first = Play.Walls(level);
        Shift(level, 1, 0, () => level.Character.position = new Vector3(6.5f, 0, 0));
        Assert.Equal(0.1f, level.Character.position.x, 0.001);
        Shift(level, -1, 0, () => level.Character.position = new Vector3(-6.5f, 0, 0));
        Assert.Equal(first, Play.Walls(level));
    }

    // After the shift each block has the coordinates of its slot moved by (dx, dy), and holds the
    // walls that were shown at those coordinates, if any; every block is built whole. Shifting back
    // gives the first walls again, the freed row or column generated from its coordinates.
    static void Shift(LevelGenerator level, int dx, int dy, Action start) {
        // Copied so that the coordinates from before the shift stay available for comparison.
        LevelGenerator.int2[] before = (LevelGenerator.int2[])level.BlockIndicies.Clone();
        bool[][] walls = Play.Walls(level);
        start();
        Play.Frames(1);
        Play.Hold();
        Play.Frames(40);
        for (int b = 0; b < 9; b++) {
            LevelGenerator.int2 now = level.BlockIndicies[b];
            Assert.Equal(before[b].x + dx, now.x);
            Assert.Equal(before[b].y + dy, now.y);
            // A result of -1 marks coordinates that were not in the old window, whose walls are
            // not compared.
            int shown = Array.FindIndex(before, c => c.x == now.x && c.y == now.y);
            if (shown >= 0)
                Assert.Equal(walls[shown], Play.Walls(level)[b]);
            LevelTests.AssertBuilt(level, b);
        }
    }
}
