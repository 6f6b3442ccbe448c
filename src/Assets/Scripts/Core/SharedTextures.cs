using UnityEngine;

// Art the boot loaders hand on to the menu and the loading screen.
public static class SharedTextures {
  public static Texture MenuBackgroundTexture = null;
  public static Texture GameLogoTexture = null;
  public static Texture MenuLoadingTitleTexture = null;
  public static Texture DarkSideAvatarTexture = null;
  public static Texture LightSideAvatarTexture = null;
  public static Material DarkSideAvatarMaterial = null;
  public static Material LightSideAvatarMaterial = null;
}
