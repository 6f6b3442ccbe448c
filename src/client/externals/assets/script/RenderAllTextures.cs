/*
 * Draws every loaded texture to the screen so they stay in use during loading, but only while a
 * static switch is on. Init takes a snapshot of all Texture objects, and OnGUI tiles them across
 * the screen and sets the flag that DidTexturesRender reports. With the switch off, Init and OnGUI
 * just set that flag, so callers waiting on it can move on.
 */
using UnityEngine;

#pragma warning disable 0219,0414

/// <summary>
/// Used in the loading screen to keep textures on the video card so that textures are not destroyed
/// when not used for a long time (e.g. at the loading screen).
/// Rendering only takes place when enabled through RenderAllTextureEnabled.
/// </summary>
public class RenderAllTextures : MonoBehaviour
{
    static bool sRenderAllTextures = false;

    public static void RenderAllTextureEnabled(bool b)
    {
        sRenderAllTextures = b;
    }

    Texture[] mTextures = null;
    bool mDidRender = false;

    public bool DidTexturesRender()
    {
        return mDidRender; 
    }

    public void Init()
    {
        if(sRenderAllTextures == false)
        {
            mDidRender = true;
            return;
        }

        // Clear the flag so a new snapshot counts as drawn only after OnGUI runs; if no textures
        // are found, these early returns leave the flag false.
        mDidRender = false;
        Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
        if(textures == null)
        {
            return;
        }
        if(textures.Length == 0)
        {
            return;
        }

        mTextures = new Texture[textures.Length];
        for(int i = 0; i < textures.Length; i++)
        {
            mTextures[i] = (Texture)textures[i];
        }
    }

    void OnGUI()
    {
        if(sRenderAllTextures == false)
        {
            mDidRender = true;
            return;
        }

        if(mTextures == null)
        {
            return;
        }
        int textureCount = mTextures.Length;
        if(textureCount == 0)
        {
            return;
        }

        int renderCount = 32;

        // Rows are integer division plus one: 70 textures give 70 / 32 = 2, so 3 rows, and an
        // exact 64 still adds an empty row.
        int rowCount = textureCount / renderCount;
        rowCount++;

        // Integer division happens before the float assignment, so tile width is truncated, e.g. a
        // 1000-pixel screen gives 31.
        float width = Screen.width / renderCount;
        float height = Screen.height / rowCount;
        for(int row = 0; row < rowCount + 1; row++)
        {
            for(int i = 0; i < renderCount; i++)
            {
                int index = i + (row * renderCount);
                // The row loop goes one past rowCount, so this check skips tiles that have no
                // texture.
                if(index >= textureCount)
                {
                    continue;
                }

                Texture texture = mTextures[index];
                GUI.DrawTexture(new Rect(width * i, height * row, width, height), texture);
            }
        }

        mDidRender = true;
    }
}
