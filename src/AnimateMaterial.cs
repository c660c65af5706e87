using UnityEngine;

public class AnimateMaterial : MonoBehaviour {
    public Vector2 ScrollSpeed = new Vector2(0.02f, 0.01f);

    // Floor and wall renderers, handed in by LevelGenerator.
    public MeshRenderer[] mats;

    private void Update() {
        // Set from the time, not added to, since blocks of one level type share their materials.
        foreach (MeshRenderer r in mats)
            r.sharedMaterial.mainTextureOffset = ScrollSpeed * Time.time;
    }
}
