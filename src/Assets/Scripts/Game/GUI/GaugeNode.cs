/*
 * Gauge segment whose filled sprite SetFilled clips to full width and to the given fraction of its
 * height. Its size getters cache the MeshFilter's mesh on first use, call themselves again once it
 * is cached, and report 0 when there is no mesh.
 */
using UnityEngine;

public class GaugeNode : MonoBehaviour 
{	
	public SpriteText multiplierText = null;
	public tk2dSprite		gaugeImgEmpty;
	public tk2dClippedSpriteSample gaugeImgFilled = null;
	
	public string smartBombIconName = string.Empty;
	public bool isLocked = false;
	
	Mesh mesh;
	
	public void SetFilled(float fillPercentage)
	{
		gaugeImgFilled.clipTopRight = new Vector2(1.0f, fillPercentage);
	}
	
	public float GetHeight()
	{
		// lazy initialize the mesh
		if (mesh)
		{
			return mesh.bounds.size.y;
		}
		else
		{
			mesh = ((MeshFilter)GetComponent("MeshFilter")).mesh;
			if (mesh)
			{
				return GetHeight();
			}
			else
			{
				return 0;
			}
		}
	}

	public float GetWidth()
	{
		// lazy initialize the mesh
		if (mesh)
		{
			return mesh.bounds.size.x;
		}
		else
		{
			mesh = ((MeshFilter)GetComponent("MeshFilter")).mesh;
			if (mesh)
			{
				return GetWidth();
			}
			else
			{
				return 0;
			}
		}
	}
	
}
