// Shared by the tk2d and EZ GUI stand-ins: the renderer/mesh a sprite brings, and pointer presses hit-tested against a collider.
using UnityEngine;

internal static class SpriteSupport
{
	// Gives the object a MeshFilter holding a fresh mesh and a renderer with its own material; returns the mesh.
	public static Mesh Attach(Component c)
	{
		GameObject go = c.gameObject;
		MeshFilter filter = go.GetComponent<MeshFilter>();
		if (filter == null)
			filter = go.AddComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		mesh.name = go.name;
		filter.mesh = mesh;
		Renderer r = go.GetComponent<Renderer>();
		if (r == null)
			r = go.AddComponent<MeshRenderer>();
		if (r.sharedMaterial == null)
			r.material = new Material(Shader.Find("Unlit/Transparent"));
		return mesh;
	}

	// A touch that began (or the left mouse button going down) this frame, where no touch is given.
	public static bool Began(out Vector2 pos)
	{
		return Pointer(TouchPhase.Began, out pos);
	}

	// A touch that ended (or the left mouse button coming up) this frame.
	public static bool Ended(out Vector2 pos)
	{
		return Pointer(TouchPhase.Ended, out pos);
	}

	static bool Pointer(TouchPhase phase, out Vector2 pos)
	{
		pos = Vector2.zero;
		if (Input.touchCount > 0)
		{
			foreach (Touch t in Input.touches)
			{
				if (t.phase == phase || (phase == TouchPhase.Ended && t.phase == TouchPhase.Canceled))
				{
					pos = t.position;
					return true;
				}
			}
			return false;
		}
		pos = Input.mousePosition;
		return phase == TouchPhase.Began ? Input.GetMouseButtonDown(0) : Input.GetMouseButtonUp(0);
	}

	// True when the screen point, seen through the camera that renders the object's layer, hits the object's collider first.
	public static bool Hits(Component c, Vector2 screenPos)
	{
		Collider col = c.collider;
		if (col == null || !col.enabled)
			return false;
		int mask = 1 << c.gameObject.layer;
		foreach (Camera cam in Camera.allCameras)
		{
			if ((cam.cullingMask & mask) == 0)
				continue;
			RaycastHit hit;
			if (Physics.Raycast(cam.ScreenPointToRay(screenPos), out hit, Mathf.Infinity, mask))
				return hit.collider == col;
			return false;
		}
		return false;
	}
}
