/*
 * Lazily created singleton that loads a named parallax background asset, instantiates its layer
 * prefabs under one shared parent object, and eases every layer's scroll speed between a start and
 * an end scale. SetBackgroundData and Init both call Reset. Reset returns early if the requested
 * name is already loaded; otherwise it clears old tiles and layers and asks AssetManager for the
 * asset. Layers are built either at once from the returned object or through OnBackgroundLoad, and
 * both paths go through HandleBackgroundLoaded. That method creates the layers, sets
 * BackgroundLoaded and applies the prefab's speed settings, after which the caller drives
 * UpdateScrollSpeedScale.
 */
using UnityEngine;

public class BackgroundManager {
  /// <summary>
  /// Used when no load data is set or its backgroundName is null or empty.
  /// </summary>
  private const string kDefaultBackgroundName = "Menu";
  /// <summary>
  /// Name of the last background requested, set right after LoadAsset is called, so a second Reset
  /// for the same name returns early even if that load has not finished.
  /// </summary>
  private string mCurrentLoadedBGName;
  private static string kBackgroundPrefabsBundleName = "ParallaxBackgrounds";

  /// <summary>
  /// Static, so all layers created by this class are parented under the one "BackgroundLayers"
  /// object made by the first constructor call.
  /// </summary>
  private static GameObject LayerParent = null;
  public static bool BackgroundLoaded { get { return sBackgroundLoaded; } set { sBackgroundLoaded = value; } }
  private static bool sBackgroundLoaded = false;
  /// <summary>
  /// Replaced by SetBackgroundData; its disableLayers list is reapplied after every layer is
  /// created.
  /// </summary>
  private BackgroundLoadData mCurrentBGLoadData;

  /// <summary>
  /// Stores the data and reloads at once; if the name matches the loaded background, only the
  /// camera bounds and scroll scales are reset.
  /// </summary>
  public void SetBackgroundData(BackgroundLoadData bgData) {
    mCurrentBGLoadData = bgData;
    Reset();
  }

  /// <summary>
  /// Names the background to load and the layer indices to hide, which are positions in Layers in
  /// the order of the prefab's LayerPrefabs.
  /// </summary>
  public class BackgroundLoadData {
    public string backgroundName;
    public int[] disableLayers;
  }

  // Private Instance Data
  private MTools.MArray<BackgroundLayer> Layers;
  private Camera BackgroundCamera;
  private BackgroundPrefabs Prefabs;
  private Bounds cameraWorldBounds;

  static BackgroundManager instance = null;
  private float startScrollSpeedScale = 1.0f;
  private float endScrollSpeedScale = 1.0f;
  /// <summary>
  /// Scale change per second; multiplied by dt in UpdateScrollSpeedScale.
  /// </summary>
  private float scrollSpeedAccelerationScale = 0.1f;
  private float currentScrollSpeedScale = 1.0f;
  /// <summary>
  /// Guards the lazy creation in Instance so two threads cannot both construct the singleton.
  /// </summary>
  static readonly object padlock = new object();

  // Private because it is a singleton
  BackgroundManager() 
  {
    this.BackgroundCamera = null;
    this.Layers = null;
    this.Prefabs = null;
    sBackgroundLoaded = false;

    if (LayerParent == null) {
      LayerParent = new GameObject("BackgroundLayers");
    }
  }

  public Camera GetBackgroundCamera() {
    return this.BackgroundCamera;
  }

  public Bounds CameraWorldBounds { get{ return cameraWorldBounds; } }

  /// <summary>
  /// Reads the camera through Instance rather than this; with no camera the bounds are zero-sized
  /// at the origin.
  /// </summary>
  public void UpdateCameraWorldBounds() {
    Vector3 origin = Vector3.zero;
    Vector3 moveBounds = Vector3.zero;
    
    Camera bgCamera = BackgroundManager.Instance.GetBackgroundCamera();
    
    if (bgCamera != null) {
      // Figure out the center from the camera
      int cWidth = Screen.width;
      int cHeight = Screen.height;
      
      // Forces landscape dimensions: a 640x960 portrait screen becomes cWidth 960, cHeight 640.
      if (cWidth < cHeight) {
        cHeight = Screen.width;
        cWidth = Screen.height;
      }
      
      // Screen center projected at depth 10 in front of the camera.
      origin = bgCamera.ScreenToWorldPoint(new Vector3(cWidth * 0.5f, cHeight * 0.5f, 10.0f));
      // World-space span of the whole screen, passed below as the Bounds size rather than its
      // extents.
      moveBounds = bgCamera.ScreenToWorldPoint(new Vector3(cWidth, cHeight, 0.0f)) - bgCamera.ScreenToWorldPoint(Vector3.zero);
    }

    cameraWorldBounds = new Bounds(origin, moveBounds);
  }

  public static BackgroundManager Instance {
    get {
      lock (padlock) {
        if (instance == null) {
          instance = new BackgroundManager();
        }
        return instance;
      }
    }
  }
        
  public void Init() {
    Reset();
  }

  /// <summary>
  /// Camera bounds and scroll scales are reset even when the loaded background is kept; factory
  /// tiles are cleared before their layers are destroyed.
  /// </summary>
  private void Reset() {
    UpdateCameraWorldBounds();
    
    this.startScrollSpeedScale = 1.0f;
    this.endScrollSpeedScale = 1.0f;
    this.scrollSpeedAccelerationScale = 0.1f;
    this.currentScrollSpeedScale = 1.0f;

    string bgToLoad = kDefaultBackgroundName;
    if (mCurrentBGLoadData != null && !string.IsNullOrEmpty(mCurrentBGLoadData.backgroundName)) {
      bgToLoad = mCurrentBGLoadData.backgroundName;
    }

    // we already loaded the proper background, don't load it again
    if (mCurrentLoadedBGName == bgToLoad && mCurrentLoadedBGName != null) {
      return;
    }

    sBackgroundLoaded = false;

    if (this.Layers != null) {
      // Before we clear the layers, we need to clear the factory of all tiles
      GameFactory.Instance.ClearType(GameFactoryBaseObj.GameFactoryObjIDs.eBackgroundTile);

      for (int ii = 0; ii < this.Layers.count();++ii) {
        UnityEngine.Object.Destroy(this.Layers.objectAtIndex(ii).gameObject);
      }

      this.Layers.clear();
      this.Layers = null;
    }

    this.Layers = new MTools.MArray<BackgroundLayer>();
    
    if (this.Prefabs != null) {
      this.Prefabs = null;
    }

    // Re-read on every reload, so a changed main camera is picked up.
    this.BackgroundCamera = Camera.main;

    // Load the new background.
    GameObject prefabsGO = AssetManager.Instance.LoadAsset(kBackgroundPrefabsBundleName, bgToLoad, OnBackgroundLoad) as GameObject;
    mCurrentLoadedBGName = bgToLoad;
    
    if (prefabsGO != null) {
      this.Prefabs = prefabsGO.GetComponent<BackgroundPrefabs>();
      this.HandleBackgroundLoaded();
    }
  }
  
  /// <summary>
  /// Copies the loaded prefab's speed settings and snaps every layer to the start scale; does
  /// nothing until Prefabs is set.
  /// </summary>
  public void ResetScrollSpeedScale() {
    if (this.Prefabs == null) {
      return;
    }
    
    this.startScrollSpeedScale = Prefabs.startScrollSpeedScale;
    this.endScrollSpeedScale = Prefabs.endScrollSpeedScale;
    this.scrollSpeedAccelerationScale = Prefabs.scrollSpeedAccelerationScale;
    
    this.currentScrollSpeedScale = startScrollSpeedScale;
    
    int layerCount = this.Layers.count();
    BackgroundLayer layer = null;
    
    for (int ii = 0; ii < layerCount; ++ii) {
      layer = this.Layers.objectAtIndex(ii);
      layer.ScrollSpeedModifierUpdate(this.currentScrollSpeedScale);
    }
  }
  
  /// <summary>
  /// Moves the current scale toward the target for percentToEnd by one step of acceleration times
  /// dt, then pushes it to every layer. Example: start 1, end 2, acceleration 0.1 and percentToEnd
  /// 0.5 give a target of 1.5; with dt 0.5 a current 1.0 becomes 1.05.
  /// </summary>
  public void UpdateScrollSpeedScale(float dt, float percentToEnd) {
    percentToEnd = Mathf.Clamp01(percentToEnd);
    
    float targetScrollSpeed = startScrollSpeedScale + ((endScrollSpeedScale - startScrollSpeedScale) * percentToEnd);
    // Exact float compare; when not equal a full step is taken, so current can pass the target and
    // be stepped back on the next call.
    if (targetScrollSpeed == currentScrollSpeedScale) {
      // Same-dee-same-dee-same
      return;
    }
    
    float increment = scrollSpeedAccelerationScale * dt;
    if (targetScrollSpeed < currentScrollSpeedScale) {
      increment = -increment;
    }
    
    // Clamped between the start and end scales.
    currentScrollSpeedScale = Mathf.Clamp((currentScrollSpeedScale + increment), startScrollSpeedScale, endScrollSpeedScale);
    
    // Get list of layers
    int layerCount = this.Layers.count();
    BackgroundLayer layer = null;
    
    for (int ii = 0; ii < layerCount; ++ii) {
      layer = this.Layers.objectAtIndex(ii);
      layer.ScrollSpeedModifierUpdate(currentScrollSpeedScale);
    }
  }

  // Private instance functions

  // AssetManager BackgroundLoad callback
  private void OnBackgroundLoad(UnityEngine.Object obj) {

    // Objects without a GameObject or a BackgroundPrefabs component leave Prefabs unchanged or
    // null, and no layers are built.
    GameObject prefabsGO = obj as GameObject;

    if (prefabsGO != null) {
      this.Prefabs = prefabsGO.GetComponent<BackgroundPrefabs>();

      this.HandleBackgroundLoaded();
    }

  }
    
  // Creates all the layers and attaches to gameobject
  private void HandleBackgroundLoaded() {
    // With no BackgroundPrefabs component no layers are made and BackgroundLoaded stays false.
    if (this.Prefabs == null) {
      return;
    }
    
    this.UpdateCameraWorldBounds();

    int length = Prefabs.LayerPrefabs.Length;
    for (int ii = 0; ii < length; ++ii) {
      // Create Layer
      this.CreateLayer(Prefabs.LayerPrefabs[ii]);
    }

    // Set only after all layers have been created.
    sBackgroundLoaded = true;

    this.ResetScrollSpeedScale();
  }

  /// <summary>
  /// A prefab without a BackgroundLayer component is still instantiated but is neither parented nor
  /// tracked in Layers.
  /// </summary>
  private void CreateLayer(GameObject prefab) {
    if (prefab == null) {
      return;
    }

    GameObject layerObject = Object.Instantiate(prefab) as GameObject;

    if (layerObject != null) {
      BackgroundLayer layerScript = layerObject.GetComponent<BackgroundLayer>();

      if (layerScript != null) {
        layerScript.transform.parent = LayerParent.transform;
        this.Layers.addObject(layerScript);
      }
    }

    // Runs after each layer is created, so an index is ignored until its layer exists and is then
    // applied again on each later creation.
    if (mCurrentBGLoadData == null) {
      return;
    }
    if (mCurrentBGLoadData.disableLayers == null) {
      return;
    }
    for (int i = 0; i != mCurrentBGLoadData.disableLayers.Length; ++i) {
      SetRenderEnabledForLayer(mCurrentBGLoadData.disableLayers[i], false);
    }
  }

  /// <summary>
  /// Instantiates the first tile prefab whose name equals prefabName; returns null when no
  /// background is loaded, nothing matches, or the match lacks a BackgroundTile.
  /// </summary>
  public BackgroundTile CreateTileWithName(string prefabName) {
    if (this.Prefabs == null) {
      return null;
    }

    BackgroundTile result = null;
    int lenPrefabs = Prefabs.TilePrefabs.Length;
    for (int i = 0; i < lenPrefabs; ++i)
    {
      if (Prefabs.TilePrefabs[i].name == prefabName)
      {
        GameObject tileObject = Object.Instantiate(Prefabs.TilePrefabs[i]) as GameObject;
        if (tileObject != null)
        {
          result = tileObject.GetComponent<BackgroundTile>();
        }
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// IDs follow creation order in Layers; out-of-range IDs are ignored.
  /// </summary>
  public void SetRenderEnabledForLayer(int layerID, bool renderEnabled) {
    int layerCount = Layers.count();
    if (layerID < 0 || layerID >= layerCount) {
      return;
    }

    BackgroundLayer layer = Layers.objectAtIndex(layerID);
    // Unity's bool conversion also treats a destroyed layer as false.
    if (layer) {
      layer.SetRenderEnabled(renderEnabled);
    }
  }

}
