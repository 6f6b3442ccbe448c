/*
 * Polls every loaded Unity object about once a second of real time, counts them by kind with
 * estimated or profiler-reported memory, and shows the totals as on-screen labels. Update decides
 * when to refresh, UpdateObjectsReport rebuilds the label strings and the running maxima, and
 * OnGUI only draws the strings built last. The maxima are instance fields, so they only grow for
 * the life of the component. Passing true to UpdateObjectsReport also writes a text listing of
 * named Texture2D objects before counting.
 */
using UnityEngine;
using System;

public class PrintTotalObjectInfo : MonoBehaviour 
{
	private const float TimeBetweenUpdates = 1.0f;
	
	public bool LetDestroy = false;
	public bool isActive = true;
	public bool DeltaSaveTextures = false;
	[HideInInspector]
	public string ReportName;
	
	private string mAll = string.Empty;
	private string mTextures = string.Empty;
	private string mAdvTextures = string.Empty;
	private string mAudioClips = string.Empty;
	private string mMeshes = string.Empty;
	private string mMaterial = string.Empty;
	private string mGameObject = string.Empty;
	private string mComponents = string.Empty;
	private string mArray = string.Empty;
	private string mHeapSize = string.Empty;
	private string mGCSize = string.Empty;
	
	private int mAllHigh = 0;
	private int mTexturesHigh = 0;
	private int mAdvTexturesHigh = 0;
	private int mAudioClipsHigh = 0;
	private int mMeshesHigh = 0;
	private int mMaterialHigh = 0;
	private int mGOHigh = 0;
	private int mComponentsHigh = 0;
	private int mArrayHigh = 0;
	
	private float mLastTime = 0.0f;
	
	void Awake()
	{
		// Unless LetDestroy is set, the object survives scene loads, so its maxima keep
		// accumulating across scenes.
		if(!LetDestroy)
		{
			GameObject.DontDestroyOnLoad(this.gameObject);
		}
		// Starting the clock here delays the first refresh by at least TimeBetweenUpdates.
		mLastTime = Time.realtimeSinceStartup;
	}
	
	void Update() 
	{
		if(!isActive)
		{
			return;
		}
		float ct = Time.realtimeSinceStartup;
		// The comparison is strictly greater, so a refresh needs more than one second to pass.
		// realtimeSinceStartup keeps advancing when timeScale is zero.
		if(ct - mLastTime > TimeBetweenUpdates)
		{
			mLastTime = Time.realtimeSinceStartup;
			UpdateObjectsReport(false);
		}		
	}
	
	public void UpdateObjectsReport(bool generateReportFiles) 
	{
		// FindObjectsOfTypeAll also returns assets and inactive objects, and every later loop
		// walks this one array.
		UnityEngine.Object[] r = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
		int allSize =r.Length;
		if(allSize > mAllHigh){mAllHigh = allSize;}
		mAll = "All: "+ allSize + " : High: "+ mAllHigh;
		
		Type t = typeof(Texture);
		Type t2d = typeof(Texture2D);
		Type tac = typeof(AudioClip);
		Type tme = typeof(Mesh);
		Type tma = typeof(Material);
		Type tgo = typeof(GameObject);
		Type tco = typeof(Component);		
		
		int texturesAdvCount = 0;
		int texturesAdvSize = 0;
		int texturesCount = 0;
		int audioClipsCount = 0;
		int audioClipsSize = 0;
		int meshCount = 0;
		int meshSize = 0;
		int materialCount = 0;
		int materialSize = 0;
		int goCount = 0;
		int goSize = 0;
		int componentsCount = 0;
		int arrayCount = 0;
		
		if(generateReportFiles)
		{
			// A null ReportName gives no prefix; any other value is joined to the file name with
			// an underscore.
			string reportNameSuffix = ReportName;
			if(reportNameSuffix == null)
			{
				reportNameSuffix = string.Empty;
			}
			else
			{
				reportNameSuffix += "_";
			}
			
			MTools.MBinaryWriter w = new MTools.MBinaryWriter();
			w.Open(ResourceUtils.GetVersionedWritePath(reportNameSuffix+"Reports_"+MTools.MTime.ConstantTimeStamp().ToString()+".txt", "Reports"), false, true);	
			// If the file cannot be opened, the method returns before counting, so every label
			// keeps the values from the previous refresh.
			if(!w.isOpen())
			{
				return;
			}
			
			w.Write("Textures\n");
			for(int i=0; i<allSize; ++i)
			{
				Type tx = r[i].GetType();
				// IsSubclassOf is false for the type itself. Only derived texture types reach this
				// branch, and only exact Texture2D instances are listed.
				if(tx.IsSubclassOf(t))
				{
					if(tx == t2d)
					{
						Texture2D te = (Texture2D)r[i];
						// Unnamed textures are left out of the file only; the counting loop below
						// still includes them.
						if(string.IsNullOrEmpty(te.name))
						{
							continue;
						}
						w.Write(te.name+" : "+te.width + "x" + te.height + " : "+te.format.ToString()+"\n");
					}
				}
			}
			w.Close();
			w = null;
		}		
		
		for(int i=0; i<allSize; ++i)
		{
			Type tx = r[i].GetType();
			if(tx.IsSubclassOf(t))
			{
				if(tx == t2d)
				{
					Texture2D te = (Texture2D)r[i];
					// Formats not listed keep this default of 32. Estimated bytes are width times
					// height times this factor: a 256x256 RGBA32 texture gives 256*256*4 = 262144,
					// shown later as 0.25mb.
					float bpp = 32.0f;
					switch(te.format)
					{
						case TextureFormat.Alpha8 :
						bpp = 1.0f;
						break;
						case TextureFormat.ARGB32 :
						bpp = 4.0f;
						break;
						case TextureFormat.ARGB4444 :
						bpp = 2.0f;
						break;
						case TextureFormat.ATF_RGBA_JPG  :
						bpp = 4.0f;
						break;
						case TextureFormat.ATF_RGB_DXT1  :
						bpp = 3.0f;
						break;
						case TextureFormat.ATF_RGB_JPG  :
						bpp = 3.0f;
						break;
						case TextureFormat.BGRA32  :
						bpp = 4.0f;
						break;
						case TextureFormat.DXT1  :
						bpp = 4.0f;
						break;
						case TextureFormat.DXT5  :
						bpp = 4.0f;
						break;
						case TextureFormat.ETC_RGB4  :
						bpp = 3.0f;
						break;
						case TextureFormat.PVRTC_RGB2  :
						bpp = 0.25f;
						break;
						case TextureFormat.PVRTC_RGB4  :
						bpp = 0.5f;
						break;
						case TextureFormat.PVRTC_RGBA2  :
						bpp = 0.35f;
						break;
						case TextureFormat.PVRTC_RGBA4  :
						bpp = 0.5f;
						break;
						case TextureFormat.RGB24  :
						bpp = 3.0f;
						break;
						case TextureFormat.RGB565  :
						bpp = 2.0f;
						break;
						case TextureFormat.RGBA32  :
						bpp = 4.0f;
						break;
						default :
						break;
					}
					texturesAdvCount++;
					// Each product is truncated to an int before it is added to the total.
					texturesAdvSize += (int)((float)te.width * (float)te.height * bpp);
				}
				else
				{
					texturesCount++;
				}
			}
	        else if(tac == tx)
			{
				audioClipsCount++;
				audioClipsSize += UnityEngine.Profiler.GetRuntimeMemorySize(r[i]);
			}
			else if(tme == tx)
			{
				meshCount++;
				meshSize += UnityEngine.Profiler.GetRuntimeMemorySize(r[i]);
			}
			else if(tma == tx)
			{
				materialCount++;
				materialSize += UnityEngine.Profiler.GetRuntimeMemorySize(r[i]);
			}
	        else if(tgo == tx)
			{
				goCount++;
				goSize += UnityEngine.Profiler.GetRuntimeMemorySize(r[i]);
			}
			
			// This test sits outside the else-if chain, so the component count does not depend on
			// which branch above was taken.
			if(tx.IsSubclassOf(tco))
			{
				componentsCount++;
			}
		}
		
		// Each High value is the largest count seen by any refresh of this instance.
		if(texturesCount > mTexturesHigh){mTexturesHigh = texturesCount;}
		if(texturesAdvCount > mAdvTexturesHigh){mAdvTexturesHigh = texturesAdvCount;}
		if(audioClipsCount > mAudioClipsHigh){mAudioClipsHigh = audioClipsCount;}
		if(meshCount > mMeshesHigh){mMeshesHigh = meshCount;}
		if(materialCount > mMaterialHigh){mMaterialHigh = materialCount;}
		if(goCount > mGOHigh){mGOHigh = goCount;}
		if(componentsCount > mComponentsHigh){mComponentsHigh = componentsCount;}
		if(arrayCount > mArrayHigh){mArrayHigh = arrayCount;}
		
		// Memory figures are bytes divided by 1024 twice.
		mAdvTextures = "AdvTexture: "+ texturesAdvCount + 
							" : High: "+ mAdvTexturesHigh + 
							" : Memory: "+ (float)texturesAdvSize/1024.0f/1024.0f + "mb";
		
		mTextures = "Texture: "+ texturesCount + 
						" : High: "+ mTexturesHigh; 
		
		mAudioClips = "AudioClips: "+ audioClipsCount + 
							" : High: "+ mAudioClipsHigh + 
							" : Memory: "+ (float)audioClipsSize/1024.0f/1024.0f + "mb";
		
		mMeshes = "Meshes: "+ meshCount + 
						" : High: "+ mMeshesHigh+
						" : Memory: "+ (float)meshSize/1024.0f/1024.0f + "mb";
		
		mMaterial = "Materials: "+ materialCount + 
							" : High: "+ mMaterialHigh + 
							" : Memory: "+ (float)materialSize/1024.0f/1024.0f + "mb";
		
		mGameObject = "GameObjects: "+ goCount + 
							" : High: "+ mGOHigh + 
							" : Memory: "+ (float)goSize/1024.0f/1024.0f + "mb";
		
		mComponents = "Components: "+ componentsCount + 
						" : High: "+ mComponentsHigh; 
		
		mArray = "MArray: "+ arrayCount + 
						" : High: "+ mArrayHigh; 
		
		mHeapSize = "Heap: "+ (float)Profiler.usedHeapSize/1024.0f/1024.0f + "mb";
		// Passing false reads the managed total without forcing a collection first.
		mGCSize = "GCManagedSize: "+ (float)System.GC.GetTotalMemory(false)/1024.0f/1024.0f + "mb";
	}
	
	void OnGUI() 
	{
		// Drawing stops when LetDestroy is set, while Update keeps refreshing the strings as long
		// as isActive is true.
		if(LetDestroy || !isActive) 
		{
			return;
		}
	
		GUILayout.Label(mAll);
		GUILayout.Label(mAdvTextures);
		GUILayout.Label(mTextures);
		GUILayout.Label(mAudioClips);
		GUILayout.Label(mMeshes);
		GUILayout.Label(mMaterial);
		GUILayout.Label(mGameObject);
		GUILayout.Label(mComponents);
		GUILayout.Label(mArray);
		GUILayout.Label(mHeapSize);
		GUILayout.Label(mGCSize);
	}	
}
