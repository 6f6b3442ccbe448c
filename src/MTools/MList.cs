/*
 * First-in first-out queue on a LinkedList: PushBack adds at the tail and PopFront takes from the
 * head.
 */
using System.Collections.Generic;

namespace MTools
{
	// First in, first out list.
	public class MList
	{
		private LinkedList<object> mObjects = new LinkedList<object>();
		
		public void PushBack (object o)
		{
			mObjects.AddLast(o);
		}
		
		public object PopFront ()
		{
			if (mObjects.Count == 0) {
				// An empty queue returns null, the same as a stored null.
				return null;
			}
			object o = mObjects.First.Value;
			mObjects.RemoveFirst();
			return o;
		}
		
		public int count ()
		{
			return mObjects.Count;
		}
	}
}
