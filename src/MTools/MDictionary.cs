/*
 * Keeps keys and values in two parallel MArrays, where index i of one belongs to index i of the
 * other. Every lookup is a linear scan by string content, so finding a key takes time in
 * proportion to count().
 */
namespace MTools
{
	// String-keyed table that keeps its entries in insertion order; allKeys()/allValues() are the live arrays.
	public class MDictionary
	{
		private MArray mKeys;
		private MArray mValues;
		
		public MDictionary () : this(4)
		{
		}
		
		public MDictionary (int capacity)
		{
			mKeys = new MArray(capacity);
			mValues = new MArray(capacity);
		}
		
		/// <summary>
		/// Pairs keys[i] with values.objectAtIndex(i) in order and does no duplicate check; values
		/// needs at least keys.Length entries.
		/// </summary>
		public MDictionary (string[] keys, MArray values) : this(keys.Length)
		{
			for (int i = 0; i < keys.Length; i++) {
				addValue_unsafe(values.objectAtIndex(i), keys[i]);
			}
		}
		
		public int count ()
		{
			return mKeys.count();
		}
		
		public int indexOfObjectWithKey (string key)
		{
			int m = mKeys.count();
			for (int i = 0; i < m; i++) {
				// The cast to string makes == compare contents rather than references.
				if ((string)mKeys.objectAtIndex(i) == key) {
					return i;
				}
			}
			return -1;
		}
		
		public object objectWithKey (string key)
		{
			int i = indexOfObjectWithKey(key);
			// A null result can mean either a missing key or a key stored with a null value.
			return i == -1 ? null : mValues.objectAtIndex(i);
		}
		
		public object objectAtIndex (int index)
		{
			return mValues.objectAtIndex(index);
		}
		
		// a key already present gets the new value in its place
		public void addValue (object value, string key)
		{
			setValue(value, key);
		}
		
		// appends without looking for the key first
		public void addValue_unsafe (object value, string key)
		{
			mKeys.addObject(key);
			mValues.addObject(value);
		}
		
		public void setValue (object value, string key)
		{
			int i = indexOfObjectWithKey(key);
			if (i == -1) {
				addValue_unsafe(value, key);
			} else {
				mValues.setObjectAtIndex(value, i);
			}
		}
		
		public void removeObjectWithKey (string key)
		{
			int i = indexOfObjectWithKey(key);
			if (i != -1) {
				// Both arrays lose index i, so they stay aligned.
				mKeys.removeObjectAtIndex(i);
				mValues.removeObjectAtIndex(i);
			}
		}
		
		public MArray allKeys ()
		{
			return mKeys;
		}
		
		public MArray allValues ()
		{
			return mValues;
		}
		
		public void clear ()
		{
			mKeys.clear();
			mValues.clear();
		}
	}
}
