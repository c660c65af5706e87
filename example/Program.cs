// The host's part of the example: builds the scene, then runs frames from standard input, one
// line a step: the keys held (KeyCode names), the mouse's pixel position as x,y and the number of
// frames, e.g. "D 30", "Mouse0 700,384 20", "UpArrow 1". At the end of input it runs on until the
// game ends or quits.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program {

    public static void Main() {
        LevelGenerator level = Scene.Build();
        string line;
        while (!Engine.Quitting && (line = Console.ReadLine()) != null) {
            List<KeyCode> keys = new List<KeyCode>();
            Vector3 mouse = Input.mousePosition;
            int frames = 1;
            foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
                string[] xy = word.Split(',');
                if (xy.Length == 2)
                    mouse = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0);
                else if (char.IsDigit(word[0]))
                    frames = int.Parse(word);
                else
                    keys.Add(Enum.Parse<KeyCode>(word));
            }
            Engine.Hold(keys, mouse);
            Run(level, frames);
        }
        Engine.Hold(new KeyCode[0], Input.mousePosition);
        while (!Engine.Quitting && level.CharacterMovement.enabled)
            Run(level, 60);
    }

    private static void Run(LevelGenerator level, int frames) {
        for (int i = 0; i < frames && !Engine.Quitting; i++)
            Engine.Frame();
        Vector3 pos = level.Character.position;
        int block = level.GetBlockContaining(pos);
        int cell = level.GetIndexInBlock(pos, block);
        List<EnemyMovement> enemies = level.CurrentLevel.SelectMany(b => b.Enemies).Where(e => e.gameObject.activeSelf).ToList();
        Console.WriteLine("frame " + Engine.FrameCount + " time " + Time.time.ToString("F2") + " pos " + pos
            + " camera " + level.CharacterMovement.MyCamera.transform.position
            + " block " + block + " cell " + cell + (level.CurrentLevel[block].Walls[cell].Active ? " wall" : " open")
            + " health " + level.CharacterInterface.health.health + " invincible " + (level.CharacterInterface.IsInvincible ? "yes" : "no")
            + " centre (" + level.BlockIndicies[4].x + ", " + level.BlockIndicies[4].y + ")"
            + " items " + level.CurrentLevel.Sum(b => b.Items.Count(o => o.activeSelf))
            + " enemies " + enemies.Count
            + " nearest-enemy " + (enemies.Any() ? enemies.Min(e => Vector3.Distance(e.transform.position, pos)).ToString("F2") : "-")
            + " ropes " + UnityEngine.Object.FindObjectsOfType<LineRenderer>().Length);
    }
}
