/*
 * Closes OpenHashTable over MeshRenderer as a named, serializable, non-generic class.
 */
using System;
using UnityEngine;
[Serializable]
public class OpenHashTableMeshRenderer:OpenHashTable<MeshRenderer> {

}
