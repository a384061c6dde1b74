/*
 * Adapts a .NET IEnumerator to the remotable DMEnumerator interface, where Current is a method. As
 * with IEnumerator, MoveNext must return true before Current is read.
 */
using System;
using System.Collections;

namespace SpaceTime.DataModel
{
	/// <summary>
	/// Summary description for DMEnumerator.
	/// </summary>
	public class DMEnumeratorImpl : System.MarshalByRefObject, DMEnumerator, Ch.Elca.Iiop.Idl.IIdlEntity
	{
        internal DMEnumeratorImpl(IEnumerator enumerator)
        {
            _enumerator = enumerator;
        }

	    public bool MoveNext()
	    {
            return _enumerator.MoveNext();
	    }

	    public object Current()
	    {
	        return _enumerator.Current;
	    }

	    private IEnumerator _enumerator;
	}
}
