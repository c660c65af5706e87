/*
 * Closes OpenHashTable over int as a named, serializable, non-generic class.
 */
using System;
[Serializable]
public class OpenHashTableInt:OpenHashTable<int> {

}
