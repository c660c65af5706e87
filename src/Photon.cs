/*
 * A spinning pickup that drifts in a straight line and bounces off colliders it raycasts ahead of
 * itself. When the character comes within AquireRange it spawns its effects in the current level
 * block, calls the character's Damage with negated Energy, grants invincibility and passes itself
 * to LevelGenerator.SetFree.
 */
using UnityEngine;

public class Photon : MonoBehaviour {
    public float RotationSpeed = 2;
    public float CollisionDistance;
    public float MoveSpeed;

    public int Energy = 10;
    public int InvincibilityTime = 3;

    public float AquireRange;
    public GameObject[] Effects;
    
    private Vector3 dir = new Vector3(1, 1, 0);

    private Transform MyTransform;
    private LevelGenerator levelGenerator;
    private int block;
    private RaycastHit hit;

    private void Start() {
        MyTransform = transform;
        levelGenerator = GameObject.FindGameObjectWithTag("LevelGenerator").GetComponent<LevelGenerator>();
        // Lengthens the ray by one frame's step; dir (1, 1, 0) has magnitude about 1.414, so
        // MoveSpeed 0.1 adds about 0.14.
        CollisionDistance += MoveSpeed * dir.magnitude;
    }

    private void Update() {
        transform.position += dir * MoveSpeed;

        transform.Rotate(0, 0, RotationSpeed);

        if (Physics.Raycast(transform.position, dir, out hit, CollisionDistance))
            dir = Vector3.Reflect(dir, hit.normal);

        if(Vector3.Distance(MyTransform.position, levelGenerator.Character.position) < AquireRange) {
            block = levelGenerator.GetBlockContaining(MyTransform.position);
            for(int i = 0; i < Effects.Length; i++) {
                GameObject obj = Instantiate(Effects[i], transform.position, Quaternion.identity);
                obj.transform.parent = levelGenerator.CurrentLevel[block].ItemBox;
            }
            levelGenerator.CharacterInterface.Damage(-Energy);
            levelGenerator.CharacterInterface.GiveInvincibility(InvincibilityTime);
            levelGenerator.SetFree(gameObject);
        }
    }
}
