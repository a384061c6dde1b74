/*
 * Wraps an ArrayList as a DMArrayList that remoting passes by reference. Enumeration is handed out
 * through DMEnumeratorImpl.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel {
	/// <summary>
	/// Summary description for DMArrayListImpl.
	/// </summary>
	public class DMArrayListImpl : System.MarshalByRefObject, DMArrayList, Ch.Elca.Iiop.Idl.IIdlEntity {
	
	public DMArrayListImpl() {
		_al = new System.Collections.ArrayList();
		}

	internal DMArrayListImpl(ArrayList al) {
		// Keeps the given list itself rather than a copy, so changes by either side are seen by
		// both.
		_al = al;
		}

	public override object InitializeLifetimeService () {
		// A null lease means the remoting lifetime service never expires this object.
		return null;
		}

	public void Add(object value) {
		_al.Add(value);
		}

	public int Count() {
		return _al.Count;
	}

	public object GetAt(int index) {
		return _al[index];
		}
		
    public DMEnumerator GetEnumerator() {
        return new DMEnumeratorImpl(_al.GetEnumerator());
    }

	private ArrayList _al;
	}
}
