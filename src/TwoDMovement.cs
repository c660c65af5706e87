/*
 * Drives the player character: WASD and the rope push its Rigidbody, crossing a grid edge or
 * pressing an arrow key starts a LevelGenerator transition, and the camera trails the character
 * each frame. A mouse press creates a rope segment from the character to the cursor, holding the
 * button keeps both ends updated and pulls the character, and release destroys it. Rope and
 * Contacts are filled and cleared together.
 */
using UnityEngine;
using System.Collections.Generic;

public class TwoDMovement : MonoBehaviour {

    public Transform Character;
    public Camera MyCamera;
    public float FollowSpeed, MoveSpeed = 20;

    public GameObject RopeSection;

    private LevelGenerator levelGenerator;
    private float GridExtent;
    private Transform MyTransform, CameraTransform;
    private Rigidbody CharacterRigidbody;

    private LinkedList<LineRenderer> Rope;
    private LinkedList<Vector3> Contacts;

    private void Start() {
        levelGenerator = GameObject.FindGameObjectWithTag("LevelGenerator").GetComponent<LevelGenerator>();
        Rope = new LinkedList<LineRenderer>();
        Contacts = new LinkedList<Vector3>();
        // Edge distance for grid transitions: GridSize 20 and UnitSize 2 give 40, so a transition
        // starts once the character's x or y passes +40 or -40.
        GridExtent = levelGenerator.GridSize * levelGenerator.UnitSize;
        MyTransform = transform;
        CameraTransform = MyCamera.transform;
        CharacterRigidbody = Character.GetComponent<Rigidbody>();
    }

    private void Update() {
        //Transition between grids
        if(Character.position.x > GridExtent)
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.LEFT));
        else if(Character.position.x < -GridExtent)
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.RIGHT));

        if(Character.position.y > GridExtent)
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.DOWN));
        else if(Character.position.y < -GridExtent)
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.UP));

        if (Input.GetKey(KeyCode.W))
            CharacterRigidbody.AddForce(Vector2.up * MoveSpeed);

        if (Input.GetKey(KeyCode.S))
            CharacterRigidbody.AddForce(Vector2.up * -MoveSpeed);

        if (Input.GetKey(KeyCode.A))
            CharacterRigidbody.AddForce(Vector3.right * -MoveSpeed);

        if (Input.GetKey(KeyCode.D))
            CharacterRigidbody.AddForce(Vector3.right * MoveSpeed);

        if (Input.GetKeyDown(KeyCode.UpArrow))
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.UP));

        if (Input.GetKeyDown(KeyCode.DownArrow))
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.DOWN));

        if (Input.GetKeyDown(KeyCode.LeftArrow))
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.LEFT));

        if (Input.GetKeyDown(KeyCode.RightArrow))
            StartCoroutine(levelGenerator.Move(LevelGenerator.MoveDir.RIGHT));

        if (Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();
                
        if(Input.GetMouseButtonDown(0)) {
            Vector3 dest = MyCamera.ScreenToWorldPoint(Input.mousePosition);
            // Flattens the cursor point onto the z = 0 plane the rope is drawn in.
            dest.z = 0;
            GameObject ropeObj = Instantiate(RopeSection);
            LineRenderer rope = ropeObj.GetComponent<LineRenderer>();
            rope.SetPosition(0, Character.position);
            rope.SetPosition(1, dest);
            // Contacts mirrors the rope's two endpoints; the held-button branch reads First and
            // its Next as character and cursor.
            Contacts.AddLast(Character.position);
            Contacts.AddLast(dest);
            Rope.AddLast(rope);
        }
        else if(Input.GetMouseButton(0)) {
            Vector3 dest = MyCamera.ScreenToWorldPoint(Input.mousePosition);
            dest.z = 0;
            Contacts.First.Value = Character.position;
            Contacts.Last.Value = dest;
            Rope.First.Value.SetPosition(0, Character.position);
            Rope.Last.Value.SetPosition(1, dest);
            // Pulls the character toward the cursor with force proportional to their distance:
            // character (0, 0) and cursor (3, 4) with MoveSpeed 20 give a force of (60, 80).
            CharacterRigidbody.AddForce((Contacts.First.Next.Value - Contacts.First.Value) * MoveSpeed);
        }
        else if(Rope.Count != 0){
            // Reached only when the button is up and a rope exists, so cleanup happens once after
            // release instead of every frame.
            foreach(LineRenderer rope in Rope)
                Destroy(rope.gameObject);
            Rope.Clear();
            Contacts.Clear();
        }

        //Camera Smoothing
        CameraTransform.position = Vector3.Lerp(CameraTransform.position, Character.position, FollowSpeed);
        // Lerp pulls the camera's z toward the character and this subtracts one each frame, so z
        // settles where FollowSpeed times the gap equals 1: with FollowSpeed 0.1 the camera rests
        // 10 units behind.
        CameraTransform.position += Vector3.back;
    }

    /// <summary>
    /// Shifts camera and character together by GridExtent, keeping their relative offset; LEFT with
    /// GridExtent 40 moves a character at x 41 to x 1.
    /// </summary>
    public void Move(LevelGenerator.MoveDir dir) {
        switch (dir) {
            case LevelGenerator.MoveDir.LEFT:
                CameraTransform.position -= Vector3.right * GridExtent;
                Character.position -= Vector3.right * GridExtent;
                break;
            case LevelGenerator.MoveDir.RIGHT:
                CameraTransform.position += Vector3.right * GridExtent;
                Character.position += Vector3.right * GridExtent;
                break;
            case LevelGenerator.MoveDir.DOWN:
                CameraTransform.position -= Vector3.up * GridExtent;
                Character.position -= Vector3.up * GridExtent;
                break;
            case LevelGenerator.MoveDir.UP:
                CameraTransform.position += Vector3.up * GridExtent;
                Character.position += Vector3.up * GridExtent;
                break;
        }
    }

    /// <summary>
    /// Destroys every rope segment and empties both lists, the same cleanup as releasing the mouse.
    /// </summary>
    public void Disable() {
        foreach (LineRenderer rope in Rope)
            Destroy(rope.gameObject);
        Rope.Clear();
        Contacts.Clear();
    }
}
