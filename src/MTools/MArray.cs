/*
 * Wraps a List<object> behind count/objectAtIndex style calls and tallies every construction in
 * one static counter that SaveArrayReport logs and then zeroes. Index-based calls pass straight to
 * the list, so an index outside 0..count()-1 throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MTools
{
	// Ordered, growable list of objects (Foundation style: count / objectAtIndex / addObject).
	public class MArray
	{
		/// <summary>
		/// Each constructor adds one; ClearArrayReport and SaveArrayReport set it back to 0.
		/// </summary>
		static int sArraysCreated = 0;
		
		private List<object> mObjects;
		
		public MArray () : this(4)
		{
		}
		
		public MArray (int capacity)
		{
			// A negative capacity is clamped to 0, because the List constructor throws on
			// negatives; the default constructor asks for 4.
			mObjects = new List<object>(capacity < 0 ? 0 : capacity);
			sArraysCreated++;
		}
		
		public int count ()
		{
			return mObjects.Count;
		}
		
		public object objectAtIndex (int index)
		{
			return mObjects[index];
		}
		
		public void addObject (object o)
		{
			mObjects.Add(o);
		}
		
		public void removeObject (object o)
		{
			// Removes only the first element equal to o; if none matches, nothing changes.
			mObjects.Remove(o);
		}
		
		public void removeObjectAtIndex (int index)
		{
			mObjects.RemoveAt(index);
		}
		
		public void setObjectAtIndex (object o, int index)
		{
			mObjects[index] = o;
		}
		
		public void swapObjects (int a, int b)
		{
			// Swaps through a temporary, so a == b leaves the list as it was.
			object t = mObjects[a];
			mObjects[a] = mObjects[b];
			mObjects[b] = t;
		}
		
		// clear keeps the storage for reuse, fullClear gives it back
		public void clear ()
		{
			mObjects.Clear();
		}
		
		public void fastClear ()
		{
			mObjects.Clear();
		}
		
		public void fullClear ()
		{
			mObjects.Clear();
			// TrimExcess after Clear shrinks the backing store instead of keeping its capacity.
			mObjects.TrimExcess();
		}
		
		public static void ClearArrayReport ()
		{
			sArraysCreated = 0;
		}
		
		public static void SaveArrayReport ()
		{
			Debug.Log("MArray: " + sArraysCreated + " arrays created since the last report");
			sArraysCreated = 0;
		}
	}
}
