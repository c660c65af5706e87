using UnityEngine;
using System.Collections.Generic;

public class EnemyMovement : MonoBehaviour {
    public float MoveSpeed = 0.5f;

    // Read by the pathfinding thread.
    public int block;
    public int index;

    private LevelGenerator levelGenerator;
    private Stack<int> path;

    private void Start() {
        levelGenerator = GameObject.FindGameObjectWithTag("LevelGenerator").GetComponent<LevelGenerator>();
    }

    /// <summary>
    /// Called on the pathfinding thread with the cells to walk, top first.
    /// </summary>
    public void SetPath(Stack<int> cells) {
        path = cells;
    }

    private void Update() {
        block = levelGenerator.GetBlockContaining(transform.position);
        index = levelGenerator.GetIndexInBlock(transform.position, block);

        Stack<int> cells = path;
        if (cells == null || cells.Count == 0) return;
        Vector3 target = levelGenerator.GetPosAtIndex(block, cells.Peek());
        transform.position = Vector3.MoveTowards(transform.position, target, MoveSpeed * Time.deltaTime);
        // Each cell is taken off once reached.
        if (Vector3.Distance(transform.position, target) < 0.001f)
            cells.Pop();
    }
}
