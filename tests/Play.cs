using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Runs the scene that the example builds, as the host does.
static class Play {

    public static void Frames(int count) {
        for (int i = 0; i < count; i++)
            Engine.Frame();
    }

    public static void Hold(params KeyCode[] keys) {
        Engine.Hold(keys, Input.mousePosition);
    }

    public static bool[][] Walls(LevelGenerator level) {
        return level.CurrentLevel.Select(b => b.Walls.Select(w => w.Active).ToArray()).ToArray();
    }
}
