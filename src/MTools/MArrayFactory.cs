namespace MTools
{
	// Pool of scratch MArrays, so that per-frame work doesn't allocate.
	public static class MArrayFactory
	{
		private static System.Collections.Generic.Stack<MTools.MArray> sPool = new System.Collections.Generic.Stack<MTools.MArray>();
		
		public static MTools.MArray MArray (int capacity)
		{
			if (sPool.Count > 0) {
				return sPool.Pop();
			}
			return new MTools.MArray(capacity);
		}
		
		public static void ReturnMArray (MTools.MArray a)
		{
			if (a == null) {
				return;
			}
			a.clear();
			sPool.Push(a);
		}
	}
}
