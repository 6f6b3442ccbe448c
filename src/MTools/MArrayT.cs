namespace MTools
{
	// Typed array over a store of 'capacity' slots (doubled when addObject fills it): the indexer
	// reaches every slot, count() is the number of objects added.
	public class MArray<T>
	{
		private T[] mObjects;
		private int mCount;
		
		public MArray () : this(4)
		{
		}
		
		public MArray (int capacity)
		{
			mObjects = new T[capacity < 0 ? 0 : capacity];
			mCount = 0;
		}
		
		public T this[int index]
		{
			get { return mObjects[index]; }
			set { mObjects[index] = value; }
		}
		
		public int count ()
		{
			return mCount;
		}
		
		public int capacity ()
		{
			return mObjects.Length;
		}
		
		public T objectAtIndex (int index)
		{
			return mObjects[index];
		}
		
		public void addObject (T o)
		{
			if (mCount == mObjects.Length) {
				System.Array.Resize(ref mObjects, mObjects.Length == 0 ? 4 : mObjects.Length * 2);
			}
			mObjects[mCount++] = o;
		}
		
		public void removeObjectAtIndex (int index)
		{
			if (index < 0 || index >= mCount) {
				throw new System.ArgumentOutOfRangeException("index");
			}
			mCount--;
			System.Array.Copy(mObjects, index + 1, mObjects, index, mCount - index);
			mObjects[mCount] = default(T);
		}
		
		public void clear ()
		{
			System.Array.Clear(mObjects, 0, mCount);
			mCount = 0;
		}
		
		// the store itself: valid from 0 to count() - 1
		public T[] array ()
		{
			return mObjects;
		}
	}
}
