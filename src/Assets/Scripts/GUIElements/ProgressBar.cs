/*
 * Draws a fill bar inside an outline sprite. SetBar scales the bar's x by a fraction of its
 * starting scale, picks a color from colorSteps, and lines the bar up with the outline's center,
 * left or right.
 */
using UnityEngine;

[System.Serializable]
public class ColorStep
{
  public Color color;
  public float threshold;
}

public class ProgressBar : MonoBehaviour {
	public enum AlignType
	{
		Center,
		Left,
		Right
	}
	
	public Color initialColor = Color.white;
	
	public tk2dSprite bar;
	public AlignType alignment = AlignType.Center;
    public ColorStep[] colorSteps;
	public bool barIncreases = true;
	
	private Color barColor;
	private Vector3 initialScale;
	
	private tk2dSprite outline;
	private Transform myTransform;
	private Transform barTransform;
	
	void Awake()
	{
		if (!bar)
			Debug.Log("ERROR: Progress bar missing bar sprite", gameObject);
		
		// The starting scale is the full bar; SetBar multiplies its x by the fraction, so 0.5
		// halves it.
		initialScale = bar.scale;
		
		barColor = initialColor;
		
		outline = GetComponent<tk2dSprite>();
		
		myTransform = transform;
		barTransform = bar.transform;
	}
	
	public void SetBar(float percentage) 
	{
		Vector3 s = initialScale;
		s.x *= percentage;
		bar.scale = s;
		
		SetBarColor(percentage);
		bar.color = barColor;
		
		SetBarPosition(percentage);
	}
	
	private void SetBarColor(float percentage)
	{
		// Searched from the last step down, and the first threshold passed wins. With rising
		// thresholds 0.25 and 0.5, 0.6 picks step 1, 0.3 picks step 0, and 0.1 falls back to
		// initialColor.
		for (int i = colorSteps.Length - 1; i >= 0; --i)
        {
			if (barIncreases)
			{
				if (percentage > colorSteps[i].threshold)
				{
					barColor = colorSteps[i].color;
					return;
				}
			} else if (percentage < colorSteps[i].threshold) 
			{
				barColor = colorSteps[i].color;
				return;
			}
        }
		
		barColor = initialColor;
	}
	
	private void SetBarPosition(float percentage)
	{
		Bounds barBounds = bar.GetBounds();
		Bounds outlineBounds = outline.GetBounds();
		
		Vector3 adjustment = Vector3.zero;
		
		switch(alignment)
		{
		case AlignType.Left:
			//line up left edges
			adjustment.x -= outlineBounds.extents.x - barBounds.extents.x;
			adjustment.y -= outlineBounds.extents.y - barBounds.extents.y;
			break;
		case AlignType.Right:
			adjustment.x += outlineBounds.extents.x - barBounds.extents.x;
			adjustment.y += outlineBounds.extents.y - barBounds.extents.y;
			break;
		}
		
		// Starts from this object's position on each call, so the shifts don't add up.
		barTransform.position = myTransform.position;
		barTransform.Translate(adjustment);
	}
}
