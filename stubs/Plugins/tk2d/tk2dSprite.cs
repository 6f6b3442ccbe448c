// Stand-in for 2D Toolkit's tk2dSprite: a plain sprite, with its mesh readable (as the game's copy of tk2d had it).
using UnityEngine;

public class tk2dSprite : tk2dBaseSprite
{
	public Mesh mesh { get { return BuiltMesh; } }
}
