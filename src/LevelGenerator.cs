/*
 * Keeps a 3x3 window of square grid blocks around the character, each GridSize by GridSize cells
 * of solid wall or open floor, and regenerates the edge that comes into view when Move scrolls the
 * window. Start builds the nine slot objects, then for each runs GenerateLevel to carve walls and
 * collision quads from a seed based on the block's world coordinates, FormLevelBlock to turn solid
 * cells into wall triangles, and GenerateItems to place pooled items and border pieces. Move
 * releases the leaving row or column, shifts the rest with LevelBlock.Copy, offsets items by one
 * block, runs GenerateLevel for the new edge on worker threads and finishes each slot on the main
 * thread. A coroutine periodically starts threads that run breadth-first pathfinding for enemies
 * in the character's slot, using CharacterBlock and CharacterIndex, which Update refreshes each
 * frame. Items are recycled through the static ItemPool, one stack per entry of
 * LevelTypes.AllItems.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class LevelGenerator : MonoBehaviour
{
    /// <summary>
    /// Row stride of the block-coordinate seed x + y*MaxLevelHeight that GenerateLevel and
    /// GenerateItems both use.
    /// </summary>
    private const int MaxLevelHeight = 32768;
    /// <summary>
    /// Cells per block side; Start derives halfGrid and width from it, and GetIndexInBlock resolves
    /// cells exactly when halfGrid is a power of two.
    /// </summary>
    public int GridSize = 64;
	/// <summary>
	/// World size of one cell; a block spans GridSize*UnitSize, 6.4 with the defaults.
	/// </summary>
	public float UnitSize = 0.1f;
    /// <summary>
    /// Seconds between the pathfinding passes started by CalculatePathfinding.
    /// </summary>
    public float AIReactionTime = 0.1f;

	public Transform Character;
	public TwoDMovement CharacterMovement;
	public Collider CharacterCol;
    /// <summary>
    /// Receives Die when SetFree is given the character, and is made invincible by EndGame.
    /// </summary>
    public Interface CharacterInterface;

    public Material BaseFloor;
    public Material BaseWall;

    public GUISkin guiskin;

    #region LevelTypes
    /// <summary>
    /// AllItems is the prefab list indexed by item type, and the constants are the values stored in
    /// LevelBlock.type that decide which of the three setting objects GenerateLevel and
    /// GenerateItems read.
    /// </summary>
    [System.Serializable]
    public class LevelType
    {
        public List<GameObject> AllItems;
        public const int Standard = 0;
        public Standard standard;

        public const int Cave = 1;
        public Cave cave;

        public const int Mechanical = 2;
        public Mechanical mechanical;

        /// <summary>
        /// Not read by these scripts.
        /// </summary>
        public int NumLevelTypes = 2;
    }
    public LevelType LevelTypes;

    /// <summary>
    /// Settings for rectangular rooms. Items are tried in order for each open cell, BorderIndex
    /// picks the entry of Items whose prefab lines wall sides, and room sizes are half-widths drawn
    /// with Random.Next, so MaxRoomSize itself is never drawn.
    /// </summary>
    [System.Serializable]
    public class Standard
    {
        public Material Floor;
        public Material Wall;
        public int BorderIndex;
        public Item[] Items;

        /// <summary>
        /// Rooms per block are GridSize*GridSize*Density, 3072 on a 64 grid.
        /// </summary>
        public float Density = 0.75f;
        public int MinRoomSize = 4;
        public int MaxRoomSize = 40;
    }

    /// <summary>
    /// Settings for random-walk caves; here MinRoomSize and MaxRoomSize bound the walk length
    /// instead of a room size.
    /// </summary>
    [System.Serializable]
    public class Cave
    {
        public Material Floor;
        public Material Wall;
        public int BorderIndex;
        public Item[] Items;

        /// <summary>
        /// Gives 41 walks on a 64 grid, since the loop runs while i &lt; 4096*0.01 = 40.96.
        /// </summary>
        public float Density = 0.01f;
        public int MinRoomSize = 8;
        public int MaxRoomSize = 10;
        /// <summary>
        /// A cell carved more than this many times can become a hole in GenerateItems.
        /// </summary>
        public int FloorIntegrity = 10;

        /// <summary>
        /// Entry of Items used for holes; -1 turns hole placement off.
        /// </summary>
        public int HoleIndex = -1;
    }

    /// <summary>
    /// Only Floor, Wall, BorderIndex and Items are read here; GenerateLevel carves mechanical
    /// blocks with the Standard settings.
    /// </summary>
    [System.Serializable]
    public class Mechanical
    {
        public Material Floor;
        public Material Wall;
        public int BorderIndex;
        public Item[] Items;

        public float Density = 0.01f;
        public int MinRoomSize = 8;
        public int MaxRoomSize = 10;
    }
    #endregion

    #region LevelDefinitions
    /// <summary>
    /// State of one of the nine window slots. Root, ItemBox, renderers, filters, collider and
    /// GridPos belong to the slot's fixed objects, while wall flags, meshes, materials, items and
    /// enemies are content that Copy moves between slots.
    /// </summary>
    [System.Serializable]
    public class LevelBlock
    {
        public string Name;
        /// <summary>
        /// One of the LevelType constants, chosen by the first random draw in GenerateLevel.
        /// </summary>
        public int type;
        
        public Transform Root;
        public Transform ItemBox;
        
        public Mesh Floor;
        public MeshRenderer FloorRender;
        public MeshFilter FloorFilter;
        
        public Wall[] Walls;
        /// <summary>
        /// World-space cell centres of this slot, filled in Start from GetPosAtIndex; Copy leaves
        /// them alone because they depend on the slot, not its content.
        /// </summary>
        public Vector3[] GridPos;
        public Mesh WallMesh;
        public MeshRenderer WallRender;
        public MeshFilter WallFilter;

        public MeshCollider WallCollider;
        public Rigidbody WallRigidbody;

        /// <summary>
        /// Every live object the slot owns, including enemies and border pieces; removed objects go
        /// back to ItemPool.
        /// </summary>
        public LinkedList<GameObject> Items;
        /// <summary>
        /// Pathfinding threads read this list, so adds and removes take a lock on it.
        /// </summary>
        public List<EnemyMovement> Enemies;
        
        /// <summary>
        /// Walls holds Size*Size cells, row-major from the lowest row, each starting solid.
        /// </summary>
        public LevelBlock(int Size)
        {
            Name = "Block";
            Walls = new Wall[Size * Size];
            // Start replaces this with a GridSize*GridSize array before any use.
            GridPos = new Vector3[Size];
            Enemies = new List<EnemyMovement>();
            for (int i = 0; i < Walls.Length; i++) Walls[i] = new Wall();
        }

        /// <summary>
        /// Moves content from source to dest: wall flags, shared meshes and materials are copied,
        /// items still in dest go to the pool, source's items are reparented into dest, and the
        /// enemy list is handed over, leaving source a new empty list. Move orders its calls so
        /// each dest was already emptied, by ReleaseItems or by an earlier Copy that used it as
        /// source.
        /// </summary>
        public static void Copy(LevelBlock source, LevelBlock dest)
        {
            dest.type = source.type;
            dest.Floor = source.Floor;
            for (int i = 0; i < source.Walls.Length; i++)
            {
                dest.Walls[i].Active = source.Walls[i].Active;
                dest.Walls[i].Activity = source.Walls[i].Activity;
            }
            
            dest.WallFilter.sharedMesh = source.WallFilter.sharedMesh;
            dest.WallCollider.sharedMesh = source.WallCollider.sharedMesh;

            dest.FloorRender.sharedMaterial = source.FloorRender.sharedMaterial;
            dest.WallRender.sharedMaterial = source.WallRender.sharedMaterial;

            Interface _inter;
            while (dest.Items.Count != 0)
            {
                GameObject obj = dest.Items.Last.Value;
                dest.Items.RemoveLast();
                _inter = obj.GetComponent<Interface>();
                ItemPool[_inter.ItemType].Push(obj);
            }
            // Taking from the end and adding to the end reverses the items' order: source a, b, c
            // ends as c, b, a in dest.
            while (source.Items.Count != 0)
            {
                GameObject obj = source.Items.Last.Value;
                source.Items.RemoveLast();
                obj.transform.parent = dest.ItemBox;
                dest.Items.AddLast(obj);
            }
            dest.Enemies = source.Enemies;
            source.Enemies = new List<EnemyMovement>();
        }
    }

    /// <summary>
    /// One grid cell: Active means solid, and Activity counts the carving steps that opened it,
    /// which cave hole placement compares with FloorIntegrity.
    /// </summary>
    [System.Serializable]
    public class Wall
    {
        public bool Active;
        public int Activity;

        public Wall()
        {
            Active = true;
            Activity = 0;
        }
    }
    #endregion

    #region AllTheBasicEnums/Structs
    /// <summary>
    /// item indexes LevelTypes.AllItems and ItemPool; Density is the chance, per open cell, that
    /// this entry is chosen when the entries before it were not.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        public int item;
        public float Density = 0.75f;
    }

    /// <summary>
    /// Plain integer pair; BlockIndicies uses it for the world block coordinates of each window
    /// slot.
    /// </summary>
    [System.Serializable]
    public struct int2
    {
        public int x, y;
        public int2(int X, int Y) { x = X; y = Y; }
    }

    [System.Serializable]
    public class RefInt
    {
        public int value;
        
        public RefInt() { value = 0; }
        public RefInt(int v) { value = v; }
    }
    /// <summary>
    /// One side of a wall cell that gets a border piece: pos is the unit direction of that side and
    /// rot the rotation in degrees about the z axis.
    /// </summary>
    private struct TranslateRotate
    {
        public Vector3 pos;
        public int rot;

        public TranslateRotate(Vector3 p, int r) { pos = p; rot = r; }
    }

    /// <summary>
    /// Direction passed to Move and on to CharacterMovement.Move.
    /// </summary>
    public enum MoveDir : int
    {
        UP = 0,
        DOWN = 1,
        LEFT = 2,
        RIGHT = 3,
    }
    #endregion

    /// <summary>
    /// Recycled objects, one stack per item type, indexed like LevelTypes.AllItems; static so the
    /// nested LevelBlock.Copy can push to it.
    /// </summary>
    public static Stack<GameObject>[] ItemPool;

    /// <summary>
    /// The 3x3 window: slot b has column b%3 and row b/3, with row 0 at the lowest y, column 0 at
    /// the lowest x, and slot 4 centred on the origin.
    /// </summary>
    public LevelBlock[] CurrentLevel;
    /// <summary>
    /// World block coordinates of each slot, which seed generation; Move shifts all nine by one
    /// before regenerating the new edge.
    /// </summary>
    public int2[] BlockIndicies;

    /// <summary>
    /// Breadth-first search over a block's Walls, created in Start with GridSize.
    /// </summary>
    [System.NonSerialized]
    public Pathfinding pathfinding;
    private int halfGrid;
    private float StartTime = 0.0f;

    private Vector3[] UnitVerticies;

    /// <summary>
    /// One slot per block; Move fills only the three for the edge being regenerated.
    /// </summary>
    private Thread[] threads = new Thread[9];

    /// <summary>
    /// Vertices per row of the wall grid, GridSize + 1, since n cells need n + 1 corners.
    /// </summary>
    private int width;

    /// <summary>
    /// Written by Update on the main thread and read by pathfinding threads.
    /// </summary>
    private int CharacterBlock;
	private int CharacterIndex;

    private float survivaltime;

	/// <summary>
	/// Set while Move runs so a second call returns at once.
	/// </summary>
	private bool Moving;
	private bool GameFinished = false;

    /// <summary>
    /// Latest collider mesh built in Start or FinishLevel.
    /// </summary>
    private Mesh m;
    /// <summary>
    /// Per-block collision quads that GenerateLevel fills, possibly on a worker thread, and Start
    /// or FinishLevel turn into the collider mesh; one list per block keeps concurrent threads
    /// apart.
    /// </summary>
    private List<Vector3>[] ColVerts;
    private List<int>[] ColTris;

    /// <summary>
    /// Shared (GridSize+1)^2 vertex grid at z = 2 used by every wall mesh.
    /// </summary>
    private Vector3[] GridVerts;

    private AnimateMaterial AnimMat;

    /// <summary>
    /// Runs GenerateLevel with a boxed slot number on Move's worker threads.
    /// </summary>
    private ParameterizedThreadStart pts;

    /// <summary>
    /// Builds all nine slots and generates their first content synchronously, in the order
    /// FinishLevel later repeats: walls and collision data, collider mesh, wall triangles, then
    /// items.
    /// </summary>
    void Start()
    {
        pathfinding = new Pathfinding(GridSize);
        // The coroutine first waits AIReactionTime, so CurrentLevel is filled before any
        // pathfinding thread starts.
        StartCoroutine(CalculatePathfinding());
        AnimMat = GetComponent<AnimateMaterial>();
        // Floor renderers take entries 0 to 8 and wall renderers 9 to 17.
        AnimMat.mats = new MeshRenderer[2 * 9];
        StartTime = Time.time;
        pts = new ParameterizedThreadStart(GenerateLevel);
        ColVerts = new List<Vector3>[9];
        ColTris = new List<int>[9];
        for (int i = 0; i < 9; i++)
        {
            ColVerts[i] = new List<Vector3>();
            ColTris[i] = new List<int>();
        }
        m = new Mesh();
        halfGrid = GridSize / 2;
        width = GridSize + 1;
        UnitVerticies = new Vector3[4];
        UnitVerticies[0] = new Vector3(UnitSize, UnitSize,      0);
        UnitVerticies[1] = new Vector3(UnitSize,        0,      0);
        UnitVerticies[2] = new Vector3(0,               0,      0);
        UnitVerticies[3] = new Vector3(0,        UnitSize,      0);

		BlockIndicies = new int2[9];
		// Slot b gets coordinate (b%3 - 1, b/3 - 1), so the first window spans -1 to 1 on each
		// axis.
		BlockIndicies[0] = new int2(-1, -1);
		BlockIndicies[1] = new int2( 0, -1);
		BlockIndicies[2] = new int2( 1, -1);
		BlockIndicies[3] = new int2(-1,  0);
		BlockIndicies[4] = new int2( 0,  0);
		BlockIndicies[5] = new int2( 1,  0);
		BlockIndicies[6] = new int2(-1,  1);
		BlockIndicies[7] = new int2( 0,  1);
		BlockIndicies[8] = new int2( 1,  1);

        // The pool count must match AllItems, since item type values index both.
        ItemPool = new Stack<GameObject>[LevelTypes.AllItems.Count];
        for (int i = 0; i < LevelTypes.AllItems.Count; i++)
        {
            ItemPool[i] = new Stack<GameObject>();
        }

		CurrentLevel = new LevelBlock[9];

		for (int BlockNum = 0; BlockNum < 9; BlockNum++)
		{
            CurrentLevel[BlockNum] = new LevelBlock(GridSize);

            CurrentLevel[BlockNum].Floor = new Mesh();
            CurrentLevel[BlockNum].WallMesh = new Mesh();
            CurrentLevel[BlockNum].Items = new LinkedList<GameObject>();

            CurrentLevel[BlockNum].Name = "Block: " + BlockNum;

            GameObject obj = new GameObject("Block #" + BlockNum);
            Transform lvl = obj.transform;
			CurrentLevel[BlockNum].Root = obj.transform;
            obj = new GameObject("ItemBox");
			CurrentLevel[BlockNum].ItemBox = obj.transform;
			CurrentLevel[BlockNum].ItemBox.parent = lvl;
			
			obj = new GameObject("Floor " + BlockNum, typeof(MeshRenderer), typeof(MeshFilter));
			// Lower-left corner of the slot: with GridSize 64 and UnitSize 0.1, slot 4 sits at
			// (-3.2, -3.2) and slot 0 at (-9.6, -9.6); the floor lies at z = 10.
			obj.transform.position = new Vector3(
				((BlockNum%3 - 1) * GridSize - halfGrid)  * UnitSize,
				((BlockNum / 3 - 1) * GridSize - halfGrid) * UnitSize,
				10);
			obj.transform.parent = lvl;
			CurrentLevel[BlockNum].FloorRender = obj.GetComponent<MeshRenderer>();
			CurrentLevel[BlockNum].FloorFilter = obj.GetComponent<MeshFilter>();
			
			float size = GridSize * UnitSize;
			// A single quad the size of one block; its uvs run from 0 to 1 across it.
			Vector3[] verts = { new Vector3(0f, 0f, 0f),
								new Vector3(size, 0f,0f),
								new Vector3(size, size, 0f),
								new Vector3(0f, size, 0f)};
			Vector2[] uvs = new Vector2[verts.Length];
			for (int i = 0; i < verts.Length; i++)
			{
				uvs[i] = new Vector2(verts[i].x / size, verts[i].y / size);
			}
			int[] tris = {  2, 1, 0,
							3, 2, 0 };
			CurrentLevel[BlockNum].Floor.vertices = verts;
			CurrentLevel[BlockNum].Floor.uv = uvs;
			CurrentLevel[BlockNum].Floor.triangles = tris;
			CurrentLevel[BlockNum].Floor.RecalculateNormals();
			CurrentLevel[BlockNum].Floor.RecalculateBounds();
			CurrentLevel[BlockNum].Floor.Optimize();
			CurrentLevel[BlockNum].FloorFilter.sharedMesh = CurrentLevel[BlockNum].Floor;
			
			obj = new GameObject(
				"Wall " + BlockNum, 
				typeof(MeshRenderer), 
				typeof(MeshFilter), 
				typeof(MeshCollider), 
				typeof(Rigidbody));
			// Same corner as the floor, written differently, with the wall mesh at z = 0.
			obj.transform.position = new Vector3(
				(BlockNum%3 * GridSize - GridSize - halfGrid) * UnitSize,
				(BlockNum/3 * GridSize - GridSize - halfGrid) * UnitSize,
				0);
			obj.transform.parent = lvl;
			CurrentLevel[BlockNum].WallRender = obj.GetComponent<MeshRenderer>();
			CurrentLevel[BlockNum].WallFilter = obj.GetComponent<MeshFilter>();

			CurrentLevel[BlockNum].WallCollider = obj.GetComponent<MeshCollider>();
			CurrentLevel[BlockNum].WallRigidbody = obj.GetComponent<Rigidbody>();
			// Kinematic, so physics forces never move the wall collider.
			CurrentLevel[BlockNum].WallRigidbody.isKinematic = true;

            AnimMat.mats[BlockNum] = CurrentLevel[BlockNum].FloorRender;
            AnimMat.mats[BlockNum + 9] = CurrentLevel[BlockNum].WallRender;

			// The same grid for every slot; rebuilt on each pass, and FinishLevel reuses the last
			// one.
			GridVerts = new Vector3[width * width];

			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < width; j++)
				{
					int curvert = i * width + j;
					// Vertex for row i, column j sits at index i*width + j, in the wall object's
					// local space.
					GridVerts[curvert] = new Vector3(j * UnitSize, i * UnitSize, 2.0f);
				}
			}
            
			CurrentLevel[BlockNum].GridPos = new Vector3[GridSize * GridSize];

			for (int i = 0; i < CurrentLevel[BlockNum].GridPos.Length; i++)
			{
				CurrentLevel[BlockNum].GridPos[i] = GetPosAtIndex(BlockNum, i);
			}

			// Walls are all still solid here, so this call mainly sets vertices and uvs; its
			// triangles are replaced after generation below.
			FormLevelBlock(ref CurrentLevel[BlockNum].WallMesh, GridVerts, BlockNum);
			
			// Runs on the main thread here; Move runs the same method on worker threads.
			GenerateLevel(BlockNum);

            m = new Mesh();
            m.vertices = ColVerts[BlockNum].ToArray();
            m.triangles = ColTris[BlockNum].ToArray();
            CurrentLevel[BlockNum].WallCollider.sharedMesh = m;

			// Rebuilds only the triangles, now from the generated walls.
			FormLevelBlock(ref CurrentLevel[BlockNum].WallMesh, BlockNum);
			GenerateItems(BlockNum);
			CurrentLevel[BlockNum].WallFilter.sharedMesh = CurrentLevel[BlockNum].WallMesh;
		}
    }

    /// <summary>
    /// Refreshes the character's slot and cell every frame for the pathfinding threads and
    /// FindPathToCharacter.
    /// </summary>
    void Update()
	{
		CharacterBlock = GetBlockContaining(Character.position);
		CharacterIndex = GetIndexInBlock(Character.position, CharacterBlock);
	}

    /// <summary>
    /// Every AIReactionTime seconds starts a new thread for the character's current slot; threads
    /// are neither joined nor reused.
    /// </summary>
    System.Collections.IEnumerator CalculatePathfinding()
    {
        ParameterizedThreadStart pts = new ParameterizedThreadStart(CalculateBlock);
        while (true)
        {
            yield return new WaitForSeconds(AIReactionTime);
            Thread thread = new Thread(pts);
            thread.Start(CharacterBlock);
        }
    }

    /// <summary>
    /// Recomputes a path for every enemy listed in the given slot.
    /// </summary>
    void CalculateBlock(object arg)
    {
        int block = (int)arg;
        // The main thread locks each Enemies list while it changes it, so the list is copied under
        // that lock.
        List<EnemyMovement> enemies = CurrentLevel[block].Enemies;
        EnemyMovement[] copy;
        lock (enemies) copy = enemies.ToArray();
        foreach(EnemyMovement e in copy)
        {
            // e.block and e.index are the enemy's own slot and cell; an enemy outside the
            // character's slot gets a one-entry path.
            e.SetPath(FindPathToCharacter(e.block, e.index));
        }
    }
    /// <summary>
    /// Returns an object to its pool and unlists it everywhere, or ends the character's life when
    /// given the character.
    /// </summary>
    public void SetFree(GameObject obj)
    {
        if(obj.tag == "Character")
        {
            Debug.Log("You Died");
            CharacterInterface.Die();
            return;
        }
        Interface ob = obj.GetComponent<Interface>();
        obj.SetActive(false);
        EnemyMovement enemy = obj.GetComponent<EnemyMovement>();
        // A moving item can be listed by a block other than the one it is in.
        foreach (LevelBlock level in CurrentLevel)
        {
            level.Items.Remove(obj);
            if (enemy)
            {
                lock (level.Enemies) level.Enemies.Remove(enemy);
            }
        }
        ItemPool[ob.ItemType].Push(obj);
    }

    /// <summary>
    /// Empties a slot leaving the window: each item is deactivated, pooled and unlisted as an
    /// enemy. An item now lying in another slot is taken straight back; the stack is last-in
    /// first-out, so Pop returns the object just pushed, which is reactivated in place and
    /// registered with the slot it sits in.
    /// </summary>
    System.Collections.IEnumerator ReleaseItems(int block)
    {
        LevelBlock ThisLevel = CurrentLevel[block];
        while (ThisLevel.Items.Count != 0)
        {
            GameObject obj = ThisLevel.Items.Last.Value;
            ThisLevel.Items.RemoveLast();
            Interface inter = obj.GetComponent<Interface>();
            int itemtype = inter.ItemType;
            obj.SetActive(false);
            ItemPool[itemtype].Push(obj);
            
            EnemyMovement enemy = obj.GetComponent<EnemyMovement>();
            if (enemy)
            {
                lock (CurrentLevel[block].Enemies) CurrentLevel[block].Enemies.Remove(enemy);
            }
            // GetBlockContaining clamps positions outside the window to an edge slot, so an item
            // past the leaving edge maps to this slot and stays pooled.
            int itemblock = GetBlockContaining(obj.transform.position);
            
            if (itemblock != block)
            {
                GameObject replacement = ItemPool[itemtype].Pop();
                replacement.transform.position = obj.transform.position;
                replacement.SetActive(true);
                replacement.transform.parent = CurrentLevel[itemblock].ItemBox;
                CurrentLevel[itemblock].Items.AddLast(replacement);

                inter = replacement.GetComponent<Interface>();
                inter.SourceBlock = itemblock;
                inter.ItemType = itemtype;
                inter.LevelType = CurrentLevel[itemblock].type;

                enemy = replacement.GetComponent<EnemyMovement>();
                if (enemy)
                {
                    lock (CurrentLevel[itemblock].Enemies) CurrentLevel[itemblock].Enemies.Add(enemy);
                }
            }
        }
        // Ends on a frame boundary, so Move's yield return resumes only after that frame.
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Scrolls the window one block: shift BlockIndicies, release the leaving edge, copy the other
    /// six slots toward it, move the character and all active items by one block, then regenerate
    /// the three new edge slots on threads and finish each on the main thread once its thread ends.
    /// </summary>
    public System.Collections.IEnumerator Move(MoveDir dir)
    {
        if (Moving) yield break;
        Moving = true;

        Vector3 offset;
        switch (dir)
        {
            case MoveDir.UP:
                // Each slot now stands for the block one lower in y, so the bottom row 0 to 2 is
                // regenerated from new coordinates.
                for (int block = 0; block < 9; block++) BlockIndicies[block].y -= 1;

                yield return StartCoroutine(ReleaseItems(6));
                yield return StartCoroutine(ReleaseItems(7));
                yield return StartCoroutine(ReleaseItems(8));

                // Copies run from the released row inward: 3 to 6 must come before 0 to 3, or slot
                // 3's content would be overwritten before it was saved.
                LevelBlock.Copy(CurrentLevel[3], CurrentLevel[6]);
                LevelBlock.Copy(CurrentLevel[4], CurrentLevel[7]);
                LevelBlock.Copy(CurrentLevel[5], CurrentLevel[8]);
                LevelBlock.Copy(CurrentLevel[0], CurrentLevel[3]);
                LevelBlock.Copy(CurrentLevel[1], CurrentLevel[4]);
                LevelBlock.Copy(CurrentLevel[2], CurrentLevel[5]);

                CharacterMovement.Move(dir);
                // Items are world objects, not part of the copied meshes, so they move one block
                // up, 6.4 units with the defaults, to stay over the cells their content now
                // occupies.
                offset = Vector3.up * GridSize * UnitSize;

                foreach (LevelBlock level in CurrentLevel)
                    foreach (GameObject obj in level.Items)
                        if (obj.activeSelf)
                            obj.transform.position = obj.transform.position + offset;

                // Each GenerateLevel call works on its own slot and its own collision lists, so
                // the three run together.
                for (int block = 0; block < 3; block++)
                {
                    threads[block] = new Thread(pts);
                    threads[block].Start(block);
                }

                for (int block = 0; block < 3; block++)
                {
                    // Waits frame by frame so the main thread keeps running; FinishLevel needs the
                    // collision lists complete.
                    while(threads[block].IsAlive)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    // Started, not awaited, so the three finishes overlap across frames and Moving
                    // is cleared before they end.
                    StartCoroutine(FinishLevel(block));
                }
                break;
            case MoveDir.DOWN:
                // Mirror of UP: the top row is released and the bottom row 0 to 2 is regenerated.
                for (int block = 0; block < 9; block++) BlockIndicies[block].y += 1;

                yield return StartCoroutine(ReleaseItems(0));
                yield return StartCoroutine(ReleaseItems(1));
                yield return StartCoroutine(ReleaseItems(2));

                // Copies run 3 to 0 before 6 to 3, for the same reason as in UP.
                LevelBlock.Copy(CurrentLevel[3], CurrentLevel[0]);
                LevelBlock.Copy(CurrentLevel[4], CurrentLevel[1]);
                LevelBlock.Copy(CurrentLevel[5], CurrentLevel[2]);
                LevelBlock.Copy(CurrentLevel[6], CurrentLevel[3]);
                LevelBlock.Copy(CurrentLevel[7], CurrentLevel[4]);
                LevelBlock.Copy(CurrentLevel[8], CurrentLevel[5]);

                CharacterMovement.Move(dir);
                offset = -Vector3.up * GridSize * UnitSize;

                foreach (LevelBlock level in CurrentLevel)
                    foreach (GameObject obj in level.Items)
                        if(obj.activeSelf)
                            obj.transform.position = obj.transform.position + offset;
                
                for (int block = 6; block < 9; block++)
                {
                    threads[block] = new Thread(pts);
                    threads[block].Start(block);
                }
                
                for (int block = 6; block < 9; block++)
                {
                    while(threads[block].IsAlive)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    StartCoroutine(FinishLevel(block));
                }
                break;
            case MoveDir.RIGHT:
                // Going RIGHT decreases x and shifts blocks right, like the UP case, which
                // decreases y.
                for (int block = 0; block < 9; block++) BlockIndicies[block].x -= 1;

                yield return StartCoroutine(ReleaseItems(2));
                yield return StartCoroutine(ReleaseItems(5));
                yield return StartCoroutine(ReleaseItems(8));

                // Column copies run 1 to 2 before 0 to 1; the new left column 0, 3, 6 is
                // regenerated below.
                LevelBlock.Copy(CurrentLevel[1], CurrentLevel[2]);
                LevelBlock.Copy(CurrentLevel[4], CurrentLevel[5]);
                LevelBlock.Copy(CurrentLevel[7], CurrentLevel[8]);
                LevelBlock.Copy(CurrentLevel[0], CurrentLevel[1]);
                LevelBlock.Copy(CurrentLevel[3], CurrentLevel[4]);
                LevelBlock.Copy(CurrentLevel[6], CurrentLevel[7]);

                CharacterMovement.Move(dir);
                offset = Vector3.right * GridSize * UnitSize;

                foreach (LevelBlock level in CurrentLevel)
                    foreach (GameObject obj in level.Items)
                        if (obj.activeSelf)
                            obj.transform.position = obj.transform.position + offset;

                threads[0] = new Thread(pts);
                threads[3] = new Thread(pts);
                threads[6] = new Thread(pts);
                threads[0].Start(0);
                threads[3].Start(3);
                threads[6].Start(6);

                while (threads[0].IsAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(FinishLevel(0));

                while (threads[3].IsAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(FinishLevel(3));

                while (threads[6].IsAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(FinishLevel(6));

                break;
            case MoveDir.LEFT:
                // Mirror of RIGHT: column 0, 3, 6 is released and the right column 2, 5, 8 is
                // regenerated.
                for (int block = 0; block < 9; block++) BlockIndicies[block].x += 1;

                yield return StartCoroutine(ReleaseItems(0));
                yield return StartCoroutine(ReleaseItems(3));
                yield return StartCoroutine(ReleaseItems(6));

                LevelBlock.Copy(CurrentLevel[1], CurrentLevel[0]);
                LevelBlock.Copy(CurrentLevel[4], CurrentLevel[3]);
                LevelBlock.Copy(CurrentLevel[7], CurrentLevel[6]);
                LevelBlock.Copy(CurrentLevel[2], CurrentLevel[1]);
                LevelBlock.Copy(CurrentLevel[5], CurrentLevel[4]);
                LevelBlock.Copy(CurrentLevel[8], CurrentLevel[7]);

                CharacterMovement.Move(dir);
                offset = -Vector3.right * GridSize * UnitSize;

                foreach (LevelBlock level in CurrentLevel)
                    foreach (GameObject obj in level.Items)
                        if (obj.activeSelf)
                            obj.transform.position = obj.transform.position + offset;

                threads[2] = new Thread(pts);
                threads[5] = new Thread(pts);
                threads[8] = new Thread(pts);
                threads[2].Start(2);
                threads[5].Start(5);
                threads[8].Start(8);

                while (threads[2].IsAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(FinishLevel(2));

                while (threads[5].IsAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(FinishLevel(5));

                while (threads[8].IsAlive)
                {
                    yield return new WaitForEndOfFrame();
                }
                StartCoroutine(FinishLevel(8));
                break;
            default:
                break;
        }
        Moving = false;
    }

    /// <summary>
    /// Main-thread half of regenerating a slot after GenerateLevel has run: collider from the
    /// collision lists, then a new wall mesh, then items, with a frame between steps to spread the
    /// work.
    /// </summary>
    System.Collections.IEnumerator FinishLevel(int block)
    {
        m = new Mesh();
        m.vertices = ColVerts[block].ToArray();
        m.triangles = ColTris[block].ToArray();
        CurrentLevel[block].WallCollider.sharedMesh = m;
        yield return new WaitForEndOfFrame();
        // A new Mesh is needed: Copy pointed the neighbouring slot's filter at this slot's old
        // WallMesh, so rewriting that mesh would change the neighbour's walls too.
        CurrentLevel[block].WallMesh = new Mesh();
        FormLevelBlock(ref CurrentLevel[block].WallMesh, GridVerts, block);
        yield return new WaitForEndOfFrame();
        CurrentLevel[block].WallFilter.sharedMesh = CurrentLevel[block].WallMesh;
        yield return new WaitForEndOfFrame();
        GenerateItems(block);
    }

    /// <summary>
    /// Sets the slot's materials, may place cave holes, then walks every cell: an open cell gets at
    /// most one item from the level type's list, and a solid cell gets one border piece per side
    /// facing an open cell or the block edge.
    /// </summary>
    void GenerateItems(int BlockNum)
    {
        LevelBlock level = CurrentLevel[BlockNum];
        int type = level.type;
        Item[] items = new Item[0];
        Interface _tempInter = null;
        GameObject _tempObj;
        int border;
        int cell;
        Stack<TranslateRotate> Transforms = new Stack<TranslateRotate>(4);
        switch(type)
        {
            case LevelType.Standard: items = LevelTypes.standard.Items;
                level.FloorRender.sharedMaterial = LevelTypes.standard.Floor;
                level.WallRender.sharedMaterial = LevelTypes.standard.Wall;
                // border is an item type, an index into AllItems and ItemPool, not into items.
                border = items[LevelTypes.standard.BorderIndex].item;
                break;

            case LevelType.Cave: items = LevelTypes.cave.Items;
                level.FloorRender.sharedMaterial = LevelTypes.cave.Floor;
                level.WallRender.sharedMaterial = LevelTypes.cave.Wall;
                border = items[LevelTypes.cave.BorderIndex].item;
                // Hole entry of the cave item list; -1 skips hole placement.
                int hole = LevelTypes.cave.HoleIndex;
                if (hole == -1) break;
                // In each row the first cell carved more than FloorIntegrity times gets a hole;
                // break leaves only the column loop, so each row gets at most one hole.
                for (int i = 0; i < GridSize; i++)
                {
                    for(int j = 0; j < GridSize; j++)
                    {
                        cell = j + i * GridSize;
                        if(CurrentLevel[BlockNum].Walls[cell].Activity > LevelTypes.cave.FloorIntegrity)
                        {
                            if (ItemPool[items[hole].item].Count > 0)
                            {
                                _tempObj = ItemPool[items[hole].item].Pop();
                                _tempObj.transform.position = CurrentLevel[BlockNum].GridPos[cell];
                                // GridPos has z = 0, so the hole sits at z = 5, between the walls
                                // at z = 2 and the floor at z = 10.
                                _tempObj.transform.position += Vector3.forward * 5;
                                _tempObj.SetActive(true);
                            }
                            else
                            {
                                _tempObj = Instantiate(LevelTypes.AllItems[items[hole].item], 
                                    CurrentLevel[BlockNum].GridPos[cell], 
                                    Quaternion.identity);
                                _tempObj.transform.position += Vector3.forward * 5;
                            }
                            _tempObj.transform.parent = level.ItemBox;
                            _tempInter = _tempObj.GetComponent<Interface>();

                            _tempInter.SourceBlock = BlockNum;
                            _tempInter.ItemType = items[hole].item;
                            _tempInter.LevelType = CurrentLevel[BlockNum].type;

                            level.Items.AddLast(_tempObj);
                            // Marked solid after the wall mesh and collider were built, so the
                            // cell gets no wall geometry or collision, while the border pass below
                            // and pathfinding reads of Walls see it as solid.
                            CurrentLevel[BlockNum].Walls[cell].Active = true;
                            break;
                        }
                    }
                }
            break;

            case LevelType.Mechanical: items = LevelTypes.mechanical.Items;
                level.FloorRender.sharedMaterial = LevelTypes.mechanical.Floor;
                level.WallRender.sharedMaterial = LevelTypes.mechanical.Wall;
                border = items[LevelTypes.mechanical.BorderIndex].item;
                break;
            // An unknown type uses item type 0 for borders and an empty item list.
            default: border = 0; break;
        }
        int _ItemType;
        // Same seed as GenerateLevel for this slot, so a block's items repeat whenever its
        // coordinates come back into the window.
        System.Random rnd = new System.Random((BlockIndicies[BlockNum].x + BlockIndicies[BlockNum].y * MaxLevelHeight) & int.MaxValue);
        EnemyMovement EM = null;
        
        // Rotations are degrees about z: a piece on the right side is turned 270, on the left 90,
        // on the bottom 180.
        TranslateRotate up = new TranslateRotate(Vector3.up, 0);
        TranslateRotate down = new TranslateRotate(Vector3.down, 180);
        TranslateRotate right = new TranslateRotate(Vector3.right, 270);
        TranslateRotate left = new TranslateRotate(Vector3.left, 90);
        
        float unitSizehalf = UnitSize / 2;
        for(int i = 0; i < GridSize; i++)
        {
            for(int j = 0; j < GridSize; j++)
            {
                cell = j + i * GridSize;
                if(CurrentLevel[BlockNum].Walls[cell].Active == false)
                {
                    // Entries roll in order and the first success wins: with two entries of
                    // Density 0.5, the first fills 50% of open cells, the second 25%, and 25% stay
                    // empty.
                    for(int k = 0; k < items.Length; k++)
                    {
                        _ItemType = items[k].item;
                        if (rnd.NextDouble() < items[k].Density)
                        {
                            if (ItemPool[_ItemType].Count > 0)
                            {
                                _tempObj = ItemPool[_ItemType].Pop();
                                _tempObj.transform.position = CurrentLevel[BlockNum].GridPos[cell];
                                _tempObj.SetActive(true);
                            }
                            else
                            {
                                // Pool empty: a new instance is made from the prefab and joins the
                                // pool once released.
                                _tempObj = Instantiate(LevelTypes.AllItems[_ItemType], CurrentLevel[BlockNum].GridPos[cell], Quaternion.identity);
                            }

                            _tempObj.transform.parent = level.ItemBox;
                            level.Items.AddLast(_tempObj);
                            _tempInter = _tempObj.GetComponent<Interface>();
                            _tempInter.SourceBlock = BlockNum;
                            _tempInter.ItemType = _ItemType;
                            _tempInter.LevelType = CurrentLevel[BlockNum].type;

                            EM = _tempObj.GetComponent<EnemyMovement>();
                            if (EM)
                            {
                                lock (level.Enemies) level.Enemies.Add(EM);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // A side counts when it lies on the block edge or faces an open cell; the edge
                    // tests come first so cell - 1 and the other neighbours stay inside the array.
                    if (j == 0)
                        Transforms.Push(left);
                    else if (!level.Walls[cell - 1].Active) // Left
                        Transforms.Push(left);
                    
                    if (i == 0)
                        Transforms.Push(down);
                    else if (!level.Walls[cell - GridSize].Active) // Down
                        Transforms.Push(down);
                    
                    if (j == GridSize - 1)
                        Transforms.Push(right);
                    else if (!level.Walls[cell + 1].Active) // Right
                        Transforms.Push(right);
                    
                    if (i == GridSize - 1)
                        Transforms.Push(up);
                    else if (!level.Walls[cell + GridSize].Active) // Up
                        Transforms.Push(up);

                    TranslateRotate tr;
                    while(Transforms.Count != 0)
                    {
                        if (ItemPool[border].Count != 0)
                        {
                            _tempObj = ItemPool[border].Pop();
                            _tempObj.transform.position = CurrentLevel[BlockNum].GridPos[cell];
                            // Reset before Rotate, which adds to the current rotation that a
                            // pooled piece still carries.
                            _tempObj.transform.rotation = Quaternion.identity;
                            _tempObj.SetActive(true);
                        }
                        else
                        {
                            _tempObj = Instantiate(LevelTypes.AllItems[border], CurrentLevel[BlockNum].GridPos[cell], Quaternion.identity);
                        }
                        tr = Transforms.Pop();
                        // Half a cell toward the side: with UnitSize 0.1 a right-side piece sits
                        // 0.05 right of the cell centre.
                        _tempObj.transform.position += unitSizehalf * tr.pos;
                        // Subtracting Vector3.back adds 1 to z.
                        _tempObj.transform.position -= Vector3.back;
                        _tempObj.transform.Rotate(Vector3.forward, tr.rot);
                        _tempObj.transform.parent = level.ItemBox;
                        _tempInter = _tempObj.GetComponent<Interface>();
                        _tempInter.SourceBlock = BlockNum;
                        _tempInter.ItemType = border;
                        _tempInter.LevelType = CurrentLevel[BlockNum].type;
                        level.Items.AddLast(_tempObj);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills a slot's Walls from its world coordinates and builds its collision quads; it runs from
    /// Start and on Move's worker threads, working on this slot's data and its own ColVerts and
    /// ColTris lists. Every cell is reset to solid, then one of three carving methods, picked by
    /// the first random draw, opens cells.
    /// </summary>
    void GenerateLevel(object block)
	{
        int BlockNum = (int)block;
		LevelBlock levelblock = CurrentLevel[BlockNum];
		
		int BlockSize = levelblock.Walls.Length;
		int cell;
		
		// The seed is x + y*MaxLevelHeight with the sign bit cleared, since Random would take a
		// negative seed's absolute value and give mirrored blocks one layout; blocks stay distinct
		// while |x| stays well under 32768.
		System.Random rnd = new System.Random((BlockIndicies[BlockNum].x + BlockIndicies[BlockNum].y * MaxLevelHeight) & int.MaxValue);
		
		for(int i = 0; i < BlockSize; i++)
		{
			levelblock.Walls[i].Active = true;
            levelblock.Walls[i].Activity = 0;
		}
        // Before a regeneration Copy has already moved this slot's items away, so this only makes
        // sure the list is empty.
        levelblock.Items.Clear();

        // A draw below 0.3 gives Mechanical, below 0.6 Cave, otherwise Standard: 30%, 30% and 40%.
        double type = rnd.NextDouble();
        levelblock.type = LevelType.Standard;
        if (type < 0.6) levelblock.type++;
        if (type < 0.3) levelblock.type++;
		switch(levelblock.type)
		{
			case LevelType.Standard:
                for(int i = 0; i < BlockSize * LevelTypes.standard.Density; i++)
		        {
			        int startindex = Mathf.RoundToInt((float)(rnd.NextDouble() * (BlockSize - 1)));
			        
			        // Half-widths: the room spans 2x columns and 2y rows around the start cell,
			        // whose row is X and column Y.
			        int x = rnd.Next(LevelTypes.standard.MinRoomSize, LevelTypes.standard.MaxRoomSize);
			        int y = rnd.Next(LevelTypes.standard.MinRoomSize, LevelTypes.standard.MaxRoomSize);
			        
			        int X = startindex / GridSize;
			        int Y = startindex % GridSize;
			        
			        // Clamps keep the room inside the block, columns Y-x to Y+x-1 and rows X-y to
			        // X+y-1. A start at row 2, column 2 cuts x to 2, covering columns 0 to 3; a
			        // start in column 0 gives x = 0 and carves nothing.
			        if (Y + x > GridSize) x = GridSize - Y;
			        if (Y - x < 0) x = Y;
			        if (X + y > GridSize) y = GridSize - X;
			        if (X - y < 0) y = X;

			        for(int j = -y; j < y; j++)
			        {
                    	for(int k = -x; k < x; k++)
                    	{
                    		cell = startindex + (j * GridSize + k);
                    		levelblock.Walls[cell].Active = false;
                            levelblock.Walls[cell].Activity++;
                    	}
			        }
                }
                // Smoothing over interior cells in row-major order: a solid cell with three or
                // four open neighbours opens, and cells opened earlier in the pass count as open
                // for later ones.
                for (int i = 1; i < GridSize - 1; i++)
                    for (int j = 1; j < GridSize - 1; j++)
                    {
                        int borderCount = 0;
                        cell = i * GridSize + j;
                        if(levelblock.Walls[cell].Active)
                        {
                            if (levelblock.Walls[cell - 1].Active == false) borderCount++;
                            if (levelblock.Walls[cell - GridSize].Active == false) borderCount++;
                            if (levelblock.Walls[cell + 1].Active == false) borderCount++;
                            if (levelblock.Walls[cell + GridSize].Active == false) borderCount++;
                            if(borderCount > 2)
                            {
                                levelblock.Walls[cell].Active = false;
                                levelblock.Walls[cell].Activity++;
                            }
                        }
                    }
			break;
			case LevelType.Cave:
                for(int i = 0; i < BlockSize * LevelTypes.cave.Density; i++)
			    {
				    int startindex = Mathf.RoundToInt((float)rnd.NextDouble() * (BlockSize - 1));

				    // 8 or 9 steps with the defaults, since Next excludes its upper bound.
				    int walkLength = rnd.Next(LevelTypes.cave.MinRoomSize, LevelTypes.cave.MaxRoomSize);

				    for(int j = 0; j < walkLength; j++)
				    {
					    levelblock.Walls[startindex].Active = false;
                        levelblock.Walls[startindex].Activity++;
					    // Steps right, left, up or down in index terms; going right past a row's
					    // end continues at the start of the next row.
					    switch(rnd.Next(0, 4))
					    {
						    case 0: startindex += 1; break;
						    // A negative index is pulled back by one row: left from cell 0 lands
						    // on cell GridSize-1, and down from the bottom row returns to the same
						    // cell.
						    case 1: startindex -= 1; if (startindex < 0) startindex += GridSize; break;
						    case 2: startindex += GridSize; break;
						    case 3: startindex -= GridSize; if (startindex < 0) startindex += GridSize; break;
					    }
					    // Wraps steps past the top row back into the bottom rows.
					    startindex %= BlockSize;
				    }
			    }
                // Opens interior solid cells fully enclosed by open cells, removing single wall
                // specks.
                for (int i = 1; i < GridSize-1; i++)
			    {
				    for (int j = 1; j < GridSize-1; j++)
				    {
					    cell = i * GridSize + j;
                        if(levelblock.Walls[i * GridSize + j].Active)
				        {
					        if( !levelblock.Walls[cell - 1].Active
					        &&  !levelblock.Walls[cell - GridSize].Active
					        &&  !levelblock.Walls[cell + 1].Active
					        &&  !levelblock.Walls[cell + GridSize].Active)
					        {
						        levelblock.Walls[cell].Active = false;
                                levelblock.Walls[cell].Activity++;
					        }
				        }
				    }
			    }
            break;
			case LevelType.Mechanical:
                // Carves with the same room and smoothing steps and the same LevelTypes.standard
                // settings as the Standard case; only the type value differs, which GenerateItems
                // uses to pick materials and items.
                for(int i = 0; i < BlockSize * LevelTypes.standard.Density; i++)
		        {
			        int startindex = Mathf.RoundToInt((float)(rnd.NextDouble() * (BlockSize - 1)));
			        
			        int x = rnd.Next(LevelTypes.standard.MinRoomSize, LevelTypes.standard.MaxRoomSize);
			        int y = rnd.Next(LevelTypes.standard.MinRoomSize, LevelTypes.standard.MaxRoomSize);
			        
			        int X = startindex / GridSize;
			        int Y = startindex % GridSize;
			        
			        if (Y + x > GridSize) x = GridSize - Y;
			        if (Y - x < 0) x = Y;
			        if (X + y > GridSize) y = GridSize - X;
			        if (X - y < 0) y = X;

			        for(int j = -y; j < y; j++)
			        {
                    	for(int k = -x; k < x; k++)
                    	{
                    		cell = startindex + (j * GridSize + k);
                    		levelblock.Walls[cell].Active = false;
                            levelblock.Walls[cell].Activity++;
                    	}
			        }
                }
                for (int i = 1; i < GridSize - 1; i++)
                    for (int j = 1; j < GridSize - 1; j++)
                    {
                        int borderCount = 0;
                        cell = i * GridSize + j;
                        if (levelblock.Walls[cell].Active)
                        {
                            if (levelblock.Walls[cell - 1].Active == false) borderCount++;
                            if (levelblock.Walls[cell - GridSize].Active == false) borderCount++;
                            if (levelblock.Walls[cell + 1].Active == false) borderCount++;
                            if (levelblock.Walls[cell + GridSize].Active == false) borderCount++;
                            if (borderCount > 2)
                            {
                                levelblock.Walls[cell].Active = false;
                                levelblock.Walls[cell].Activity++;
                            }
                        }
                    }
			break;
        }
        
		// Collision data is rebuilt from scratch for the new walls.
		ColVerts[BlockNum].Clear();
		ColTris[BlockNum].Clear();
		
		float unitSizehalf = UnitSize / 2;
        // For every solid cell, each side facing an open cell or the block edge gets a vertical
        // quad from z = -UnitSize/2 to +UnitSize/2 along that edge, in the wall object's local
        // space; sides between two solid cells get none.
        for (int i = 0; i < GridSize; i++)
        {
            for (int j = 0; j < GridSize; j++)
            {
                cell = j + i * GridSize;
                if (levelblock.Walls[cell].Active)
                {
                    // Left side, at x = j*UnitSize.
                    if (j == 0 || !levelblock.Walls[cell - 1].Active)
                    {
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize, -unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize + UnitSize, -unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize + UnitSize, unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize, unitSizehalf));

                        // Two triangles from the four vertices just added: counting from the first
                        // of them, (3, 2, 1) and (3, 1, 0).
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 2);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 4);
                    }
                    if (i == 0 || !levelblock.Walls[cell - GridSize].Active)
                    {
                        // Bottom side, at y = i*UnitSize.
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize, -unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize, -unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize, unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize, unitSizehalf));

                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 2);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 4);
                    }
                    if (j == GridSize - 1 || !levelblock.Walls[cell + 1].Active)
                    {
                        // Right side, at x = (j+1)*UnitSize.
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize, unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize + UnitSize, unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize + UnitSize, -unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize, -unitSizehalf));

                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 2);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 4);
                    }
                    if (i == GridSize - 1 || !levelblock.Walls[cell + GridSize].Active)
                    {
                        // Top side, at y = (i+1)*UnitSize.
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize + UnitSize, unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize + UnitSize, unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize, i * UnitSize + UnitSize, -unitSizehalf));
                        ColVerts[BlockNum].Add(new Vector3(j * UnitSize + UnitSize, i * UnitSize + UnitSize, -unitSizehalf));

                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 2);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 1);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 3);
                        ColTris[BlockNum].Add(ColVerts[BlockNum].Count - 4);
                    }
				}
			}
		}
	}

    /// <summary>
    /// Sets the grid vertices and uvs, then the triangles for the slot's solid cells.
    /// </summary>
    public void FormLevelBlock(ref Mesh mesh, Vector3[] verts, int LevelIndex)
	{
        mesh.vertices = verts;
        // Too few vertices to form a grid, so the uv and triangle steps are skipped.
        if (verts.Length < 2) return;
        Vector2[] uvs = new Vector2[verts.Length];

        // The last vertex is the top-right corner, so uvs run 0 to 1; with the defaults (3.2, 0)
        // maps to (0.5, 0).
        float x = verts[width * width - 1].x;
        float y = verts[width * width - 1].y;

        for (int i = 0; i < verts.Length; i++)
            uvs[i] = new Vector2(verts[i].x / x, verts[i].y / y);

        mesh.uv = uvs;
		FormLevelBlock(ref mesh, LevelIndex);
	}

	/// <summary>
	/// Writes two triangles per solid cell over corners i, i+1, i+width and i+1+width. The array is
	/// sized for every cell, and entries left for open cells stay 0, giving triangles that all use
	/// vertex 0 and cover no area.
	/// </summary>
	public void FormLevelBlock(ref Mesh mesh, int LevelIndex)
	{
		int[] tris = new int[GridSize * GridSize * 2 * 3];
		int _index = -1;
		int cell = -1;
        // Visits every vertex except the top row, since each cell's lower-left corner lies below
        // it.
        for (int i = 0; i < width * (width - 1); i++)
        {
            // The last vertex of each row starts no cell, so it is skipped and cell stays
            // in step with the GridSize*GridSize wall array.
            if (i % width == width - 1) continue;
            // With width 65, vertex 64 is skipped, so vertex 65 maps to cell 64, the first cell of
            // row 1.
            if (!CurrentLevel[LevelIndex].Walls[++cell].Active) continue;

            tris[++_index] = i + 1 + width;
            tris[++_index] = i + 1;
            tris[++_index] = i;
            tris[++_index] = i;
            tris[++_index] = i + width;
            tris[++_index] = i + 1 + width;
        }
        mesh.triangles = tris;
	}
	
	/// <summary>
	/// Maps a world position to a slot by comparing with the boundaries at plus or minus
	/// halfGrid*UnitSize, 3.2 with the defaults. A point on a boundary belongs to the lower slot,
	/// points outside the window clamp to the edge slots, and (4, 0) gives row 1, column 2, slot 5.
	/// </summary>
	public int GetBlockContaining(Vector3 pos)
	{
		int Block = 0;

		if (pos.y > halfGrid * UnitSize)
        {
            Block = 6;
        }
		else if (pos.y > -halfGrid * UnitSize)
        {
            Block = 3;
        }
		
		if (pos.x > halfGrid * UnitSize)
			Block += 2;
		else if (pos.x > -halfGrid * UnitSize)
			Block += 1;
		
		return Block;
	}

	/// <summary>
	/// Finds the cell under pos by splitting the slot at its middle and binary-searching the half
	/// holding pos, for x and then y, returning row*GridSize + column. For slot 4 with the
	/// defaults, x = 0.05 lies above the middle 0, so the column is 32 plus a search of 0 to 3.2
	/// that returns 0, matching GetPosAtIndex for column 32.
	/// </summary>
	public int GetIndexInBlock(Vector3 pos, int block)
	{
        float val = halfGrid * UnitSize;

        int x, y;

        // Left edge of the slot; adding it makes val the slot's middle.
        float next = ((block % 3 - 1) * GridSize - halfGrid) * UnitSize;
        val += next;
        if (pos.x > val)
            x = halfGrid + BinarySearch(pos.x, val, next + GridSize * UnitSize, halfGrid, halfGrid / 2);
        else
            x = BinarySearch(pos.x, next, val, halfGrid, halfGrid / 2);

        // Removes the x edge again so val can take the y edge.
        val -= next;
        next = ((block / 3 - 1) * GridSize - halfGrid) * UnitSize;
        val += next;
        if (pos.y > val)
            y = halfGrid + BinarySearch(pos.y, val, next + GridSize * UnitSize, halfGrid, halfGrid / 2);
        else
            y = BinarySearch(pos.y, next, val, halfGrid, halfGrid / 2);


		return y * GridSize + x;
	}

	/// <summary>
	/// Returns which of units equal steps between min and max holds val by halving: each round adds
	/// mid when val is above the middle, then halves mid. With units 32 and mid 16 it runs five
	/// rounds adding some of 16, 8, 4, 2, 1, so results range 0 to 31 and values outside min to max
	/// clamp to the ends.
	/// </summary>
	public int BinarySearch(float val, float min, float max, int units, int mid)
	{
		int ret = 0;
		while (units > 1)
		{
            units /= 2;
			float middle = (max + min) / 2;
			if (val > middle)
			{
				ret += mid;
                mid /= 2;
				min = middle;
			}
			else
			{
                mid /= 2;
				max = middle;
			}
		}
		return ret;
	}

    /// <summary>
    /// Returns the breadth-first path from start to the character's cell when both lie in the same
    /// slot; otherwise, when start is the character's cell, or when no path is found, a stack
    /// holding only start. Cells become (column, row) vertices.
    /// </summary>
    public Stack<int> FindPathToCharacter(int block, int start)
    {
        Stack<int> ret = new Stack<int>();
        ret.Push(start);
        if (CharacterBlock != block || start == CharacterIndex) return ret;
        Stack<int> temp = pathfinding.BreadthFirstPathfinding(CurrentLevel[block].Walls,
            new Pathfinding.vertex(start % GridSize, start / GridSize),
            new Pathfinding.vertex(CharacterIndex % GridSize, CharacterIndex / GridSize));
        if (temp.Count == 0) return ret;
        return temp;
        
    }

	/// <summary>
	/// World centre of a cell: the slot's lower-left corner plus column and row times UnitSize plus
	/// half a cell, with z = 0; slot 4, index 0 gives (-3.15, -3.15) with the defaults.
	/// </summary>
	public Vector3 GetPosAtIndex(int block, int index)
	{
		Vector3 ret = new Vector3();

		float halfUnit = UnitSize / 2;

        float move = ((block / 3 - 1) * GridSize - halfGrid) * UnitSize + halfUnit;
		ret.y = (index / GridSize) * UnitSize + move;
        move = ((block % 3 - 1) * GridSize - halfGrid) * UnitSize + halfUnit;
		ret.x = (index % GridSize) * UnitSize + move;

        return ret;
	}

    /// <summary>
    /// Runs once: records the time since Start, stops character movement and makes the character
    /// invincible, after which OnGUI shows the result.
    /// </summary>
    public void EndGame()
    {
        if(!GameFinished)
        {
            survivaltime = Time.time - StartTime;
            Debug.Log("You survived for " + Mathf.RoundToInt(survivaltime) + " seconds!");
            CharacterMovement.Disable();
            CharacterMovement.enabled = false;
            CharacterInterface.IsInvincible = true;
            GameFinished = true;
        }
    }
    
    /// <summary>
    /// Draws a box half the screen wide and one tenth of the screen width tall, centred
    /// horizontally with its top edge at mid-height.
    /// </summary>
    public void OnGUI()
    {
        if (GameFinished)
        {
            GUI.BeginGroup(new Rect(0, 0, Screen.width, Screen.height));
            float hght = Screen.width * 0.1f;
            float halfwidth = Screen.width * 0.25f;
            
            GUI.Box(new Rect(Screen.width / 2 - halfwidth, Screen.height / 2, halfwidth * 2, hght), 
                "You survived for " + Mathf.RoundToInt(survivaltime) + " seconds!", guiskin.box);
            
            GUI.EndGroup();
        }
    }
}
