/*
 * A generic set that hashes each element into one of a fixed number of List buckets, refuses
 * duplicates within a bucket and counts what it holds; SetSize builds new buckets and reinserts
 * every element, which recomputes the count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[Serializable]
public class OpenHashTable<T> {
	
	public List<T>[] hashtable;
	
	private int count;
	
	private int tablesize;

    public OpenHashTable() {
        hashtable = new List<T>[101];
        tablesize = 101;
        count = 0;
        for (int i = 0; i < tablesize; i++) {
            hashtable[i] = new List<T>();
        }
    }

    public OpenHashTable(int s) {
        hashtable = new List<T>[s];
        tablesize = s;
        count = 0;
        for (int i = 0; i < tablesize; i++) {
            hashtable[i] = new List<T>();
        }
    }

    public List<T> this[int i]{
    	get{return hashtable[i];}
    	set{hashtable[i] = value;}
    }

	public bool insert(T obj) {
        // The double modulo keeps the index in range for negative hash codes: with 101 buckets a
        // hash of -7 gives -7 % 101 = -7, then (-7 + 101) % 101 = 94.
        int index = ((obj.GetHashCode() % tablesize) + tablesize) % tablesize;
        if (hashtable[index].Contains(obj))
            return false;
	    hashtable[index].Add(obj);
        count++;
        return true;
    }

    public void Clear() {
        foreach (List<T> bucket in hashtable) bucket.Clear();
        count = 0;
    }

    public void SetSize(int c) {
        List<T>[] old = hashtable;
        hashtable = new List<T>[c];
        tablesize = c;
        count = 0;
        for (int i = 0; i < c; i++) hashtable[i] = new List<T>();
        foreach (List<T> bucket in old) foreach (T obj in bucket) insert(obj);
    }

    public int TableSize() { return tablesize;}

    public int Count() {return count;}
}
