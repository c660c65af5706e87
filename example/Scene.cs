// The host's part: builds the objects that a scene of the game holds, as the engine would load
// them. The example and the tests start from it.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scene {

    public static LevelGenerator Build() {
        // Reset empties the engine's scene first, so every call, as each test makes, starts from
        // no objects and frame 0.
        Engine.Reset();
        GameObject generator = new GameObject("LevelGenerator", typeof(LevelGenerator), typeof(AnimateMaterial));
        // Interface.Die and EnemyMovement.Start find the generator by this tag, so it must be set
        // before any frame runs.
        generator.tag = "LevelGenerator";
        LevelGenerator level = generator.GetComponent<LevelGenerator>();

        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        // The camera sits ten units back on z, and ControlTests checks that it stays there while
        // it follows.
        camera.transform.position = new Vector3(0, 0, -10);

        GameObject character = new GameObject("Character", typeof(Rigidbody), typeof(Interface), typeof(SlowDeath), typeof(TwoDMovement));
        character.tag = "Character";
        level.Character = character.transform;
        level.CharacterInterface = character.GetComponent<Interface>();
        level.CharacterInterface.health.health = 5;
        level.CharacterMovement = character.GetComponent<TwoDMovement>();
        level.CharacterMovement.Character = character.transform;
        level.CharacterMovement.MyCamera = camera.GetComponent<Camera>();
        level.CharacterMovement.FollowSpeed = 0.1f;
        // Engine.Prefab takes the rope template out of the scene, so FindObjectsOfType sees only
        // ropes instantiated from it.
        level.CharacterMovement.RopeSection = Engine.Prefab(new GameObject("RopeSection", typeof(LineRenderer)));

        GameObject photon = Prefab("Photon", typeof(Photon));
        Photon photonScript = photon.GetComponent<Photon>();
        photonScript.MoveSpeed = 0.01f;
        photonScript.CollisionDistance = 0.05f;
        photonScript.AquireRange = 0.3f;
        photonScript.Effects = new GameObject[] { Engine.Prefab(new GameObject("PhotonEffect")) };

        // Items 0 to 3 of AllItems: a border piece, a photon, an enemy and a cave hole.
        level.LevelTypes = new LevelGenerator.LevelType();
        // This order fixes the indices that Item.item and HoleIndex refer to, with the Hole prefab
        // at index 3.
        level.LevelTypes.AllItems = new List<GameObject> { Prefab("Border"), photon, Prefab("Enemy", typeof(EnemyMovement)), Prefab("Hole") };
        level.LevelTypes.standard = new LevelGenerator.Standard {
            Floor = new Material("Standard floor"), Wall = new Material("Standard wall"),
            Items = Items(), Density = 0.005f, MinRoomSize = 2, MaxRoomSize = 8 };
        level.LevelTypes.cave = new LevelGenerator.Cave {
            Floor = new Material("Cave floor"), Wall = new Material("Cave wall"),
            Items = Items(new LevelGenerator.Item { item = 3, Density = 0 }), HoleIndex = 3, Density = 0.05f, FloorIntegrity = 3 };
        level.LevelTypes.mechanical = new LevelGenerator.Mechanical {
            Floor = new Material("Mechanical floor"), Wall = new Material("Mechanical wall"), Items = Items() };
        level.guiskin = new GUISkin();
        return level;
    }

    /// <summary>
    /// Every prefab gets an Interface added after the listed types, and copies made from it carry
    /// that Interface too.
    /// </summary>
    private static GameObject Prefab(string name, params Type[] types) {
        // The GameObject constructor puts the object in the scene, and Engine.Prefab removes it
        // again, so prefabs never receive Start or Update.
        GameObject prefab = Engine.Prefab(new GameObject(name, types));
        prefab.AddComponent<Interface>();
        return prefab;
    }

    // The border piece comes first (BorderIndex 0) and is placed only beside walls.
    private static LevelGenerator.Item[] Items(params LevelGenerator.Item[] more) {
        List<LevelGenerator.Item> items = new List<LevelGenerator.Item> {
            new LevelGenerator.Item { item = 0, Density = 0 },
            new LevelGenerator.Item { item = 1, Density = 0.004f },
            new LevelGenerator.Item { item = 2, Density = 0.003f } };
        // The extra items go after the three base ones, so their positions in the array start at
        // 3.
        items.AddRange(more);
        return items.ToArray();
    }
}
