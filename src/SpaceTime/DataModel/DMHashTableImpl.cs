/*
 * Wraps a Hashtable as a DMHashTable that remoting passes by reference, with a lease that never
 * expires. Add throws on a key that is already present, while GetObj returns null for a missing
 * key.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// Summary description for DMHashTableImpl.
	/// </summary>
	public class DMHashTableImpl : System.MarshalByRefObject, DMHashTable, Ch.Elca.Iiop.Idl.IIdlEntity
	{
	public DMHashTableImpl() {
		myHash = new Hashtable();
		}

    public DMHashTableImpl(int size) {
		myHash = new Hashtable(size);
		}

	internal DMHashTableImpl(Hashtable newHash) {
		myHash = newHash;
		}

	public override object InitializeLifetimeService () {
		return null;
		}

	public void Add(object key, object val) {
		myHash.Add(key, val);
		}

	public int Count() {
		return myHash.Count;
	}

	public object GetObj(object key) {
		return myHash[key];
		}

    public bool ContainsKey(object key) {
        return myHash.ContainsKey(key);
        }

	private Hashtable myHash;
	}
}
