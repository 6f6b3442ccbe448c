// A list of load steps run one after another while a state is loading.
public class SMLoadCache
{
	private MTools.MArray mNodes = new MTools.MArray(8);
	private int mCurrentNode = 0;
	private float mTotalWeight = 0.0f;
	private float mLoadedWeight = 0.0f;
	
	public void RegisterCacheNode(SMLoadCacheNode node)
	{
		if(node == null)
			return;
		
		mNodes.addObject(node);
		mTotalWeight += node.Weight();
	}
	
	// Rewinds the cache so every node loads again
	public void OnLoadCacheBegin()
	{
		mCurrentNode = 0;
		mLoadedWeight = 0.0f;
		
		int count = mNodes.count();
		for(int i = 0; i < count; i++)
		{
			((SMLoadCacheNode)mNodes.objectAtIndex(i)).Reset();
		}
	}
	
	// The nodes are kept, the cache is run again on the next OnLoadCacheBegin
	public void OnLoadCacheEnd()
	{
	}
	
	// Runs the current node for this frame.  Returns true while there is still work to do.
	public bool UpdateCache()
	{
		int count = mNodes.count();
		if(mCurrentNode >= count)
			return false;
		
		SMLoadCacheNode node = (SMLoadCacheNode)mNodes.objectAtIndex(mCurrentNode);
		if(node.UpdateNode())
		{
			mLoadedWeight += node.Weight();
			mCurrentNode++;
		}
		
		return mCurrentNode < count;
	}
	
	public float Progress()
	{
		if(mTotalWeight <= 0.0f)
			return 1.0f;
		
		float loaded = mLoadedWeight;
		if(mCurrentNode < mNodes.count())
		{
			SMLoadCacheNode node = (SMLoadCacheNode)mNodes.objectAtIndex(mCurrentNode);
			loaded += node.Weight() * node.Progress();
		}
		
		return loaded / mTotalWeight;
	}
}
