// Stand-in for the Unify wiki's Interpolate script: a linear ease and points along a Bezier curve through the given control points.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
	public enum EaseType { Linear }

	public delegate float Function(float start, float distance, float elapsedTime, float duration);

	public static Function Ease(EaseType type)
	{
		return Linear;
	}

	static float Linear(float start, float distance, float elapsedTime, float duration)
	{
		if (elapsedTime > duration)
			elapsedTime = duration;
		return distance * (elapsedTime / duration) + start;
	}

	// slices + 1 points, from the first control point to the last.
	public static IEnumerable<Vector3> NewBezier(Function ease, Vector3[] points, int slices)
	{
		Vector3[] work = new Vector3[points.Length];
		for (int i = 0; i <= slices; i++)
		{
			float t = ease(0f, 1f, i, slices);
			points.CopyTo(work, 0);
			for (int n = work.Length - 1; n > 0; n--)
				for (int k = 0; k < n; k++)
					work[k] = work[k] + (work[k + 1] - work[k]) * t;
			yield return work[0];
		}
	}
}
