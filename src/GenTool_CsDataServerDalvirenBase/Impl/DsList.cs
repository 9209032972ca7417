/*
 * A List<T> that also serves as the non-generic IDsCollection through explicit implementations,
 * each forwarding to List<T> or to its ICollection or IList view.
 */
using System;
using System.Collections.Generic;


namespace GenTool_CsDataServerDalvirenBase.Impl
{
  [System.Runtime.InteropServices.ComVisible( false )]
  public class DsList<T> : List<T>, IDsCollection
  {
    System.Collections.IEnumerator IDsCollection.GetEnumerator()
    {
      return base.GetEnumerator();
    }

    int IDsCollection.Count
    {
      get { return base.Count; }
    }

    bool IDsCollection.IsSynchronized
    {
      get { return ((System.Collections.ICollection)this).IsSynchronized; }
    }

    object IDsCollection.SyncRoot
    {
      get { return ((System.Collections.ICollection)this).SyncRoot; }
    }

    void IDsCollection.CopyTo( Array array, int index )
    {
      ((System.Collections.ICollection)this).CopyTo( array, index );
    }

    object IDsCollection.this[int index]
    {
      get { return this[index]; }
    }

    /// <summary>
    /// Null goes through IList.IndexOf because casting null to a value-type T would throw. A
    /// non-null item that is not a T makes the cast throw InvalidCastException.
    /// </summary>
    int IDsCollection.IndexOf( object item )
    {
      if (item == null)
      {
        return ((System.Collections.IList)this).IndexOf( null );
      }

      return IndexOf( (T)item );
    }
  }
}
