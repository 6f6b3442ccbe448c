// One step of an SMLoadCache: an optional pre-load (execute + wait), then the load
// itself (execute + wait), with a weight for the loading bar.
public class SMLoadCacheNode
{
	public delegate void OnExecuteDelegate();
	public delegate bool OnWaitDelegate();		// true once the step is done
	public delegate float OnProgressDelegate();	// 0..1 while waiting
	
	private OnExecuteDelegate mPreExecute = null;
	private OnWaitDelegate mPreWait = null;
	private OnExecuteDelegate mExecute = null;
	private OnWaitDelegate mWait = null;
	private OnProgressDelegate mProgress = null;
	private float mWeight = 0.0f;
	private bool mLoadOnce = false;
	
	private int mStep = 0;
	private bool mHasLoaded = false;
	
	private SMLoadCacheNode()
	{
	}
	
	public static SMLoadCacheNode CreateNode(OnExecuteDelegate execute, OnWaitDelegate wait, float weight)
	{
		return CreateNode(null, null, execute, wait, null, weight, false);
	}
	
	public static SMLoadCacheNode CreateNode(OnExecuteDelegate preExecute, OnWaitDelegate preWait,
											 OnExecuteDelegate execute, OnWaitDelegate wait,
											 OnProgressDelegate progress, float weight, bool loadOnce)
	{
		SMLoadCacheNode node = new SMLoadCacheNode();
		node.mPreExecute = preExecute;
		node.mPreWait = preWait;
		node.mExecute = execute;
		node.mWait = wait;
		node.mProgress = progress;
		node.mWeight = weight;
		node.mLoadOnce = loadOnce;
		return node;
	}
	
	public float Weight()
	{
		return mWeight;
	}
	
	public void Reset()
	{
		mStep = (mLoadOnce && mHasLoaded) ? 4 : 0;
	}
	
	// Progress of this node alone, 0..1
	public float Progress()
	{
		if(mStep >= 4)
			return 1.0f;
		
		if(mStep == 3 && mProgress != null)
			return UnityEngine.Mathf.Clamp01(mProgress());
		
		return 0.0f;
	}
	
	// Runs the node one frame; returns true once it is done
	public bool UpdateNode()
	{
		if(mStep == 0)
		{
			if(mPreExecute != null)
				mPreExecute();
			mStep = 1;
		}
		
		if(mStep == 1)
		{
			if(mPreWait != null && !mPreWait())
				return false;
			mStep = 2;
		}
		
		if(mStep == 2)
		{
			if(mExecute != null)
				mExecute();
			mStep = 3;
		}
		
		if(mStep == 3)
		{
			if(mWait != null && !mWait())
				return false;
			mStep = 4;
			mHasLoaded = true;
		}
		
		return true;
	}
}
