/*
 * Shows a scrollable debug window built from a list of registered option objects, each of which
 * must be a BBDebugOption, since loading, saving and drawing all cast to it. OnGUI sums the
 * options' cell heights and stacks the cells top to bottom. It adds a scroll view only when that
 * total overflows the area above a close button, which asks BBDebug to close the window. Saving
 * writes each option's value, then flushes PlayerPrefs.
 */
using UnityEngine;
using System;
using MTools;

public class BBDebugBaseWindow {

	private MArray mDebugOptions = new MArray();
	
	/// <summary>
	/// Insets are fixed at construction as 10% of the screen size, so a 1000-pixel-wide screen
	/// gives a 100 inset and an 800-wide window frame.
	/// </summary>
	private float mScreenInsetX = (float)Screen.width * 0.1f;
	private float mScreenInsetY = (float)Screen.height * 0.1f;
	private Vector2 mScrollPos = new Vector2(0.0f, 0.0f);
	

    public      virtual void        RegisterDebugOption(System.Object o)
    {
		mDebugOptions.addObject(o);
	}
	
	public		virtual	string		Name() { return System.String.Empty; }
	public		virtual	Rect		WindowFrame() { 
		return new Rect(mScreenInsetX, mScreenInsetY, Screen.width - (mScreenInsetX + mScreenInsetX), Screen.height - (mScreenInsetY + mScreenInsetY)); 
	}
	public		virtual	void		OnInit() {}
    public      virtual void        RegisterDebugOptions()
    {
	}
    public          void ClearDebugOptions()
    {
        if (mDebugOptions == null) return;
        mDebugOptions.clear();
    }
	
    public          void LoadOptionValues()
    {
        int count = mDebugOptions.count();
        for (int i = 0; i < count; ++i)
        {
            BBDebugOption o = (BBDebugOption)mDebugOptions.objectAtIndex(i);
            o.LoadValue();
        }
    }
    public          void SaveOptionValues()
    {
        int count = mDebugOptions.count();
        for (int i = 0; i < count; ++i)
        {
            BBDebugOption o = (BBDebugOption)mDebugOptions.objectAtIndex(i);
            o.SaveValue();
        }
        PlayerPrefs.Save();
    }
	
	public		virtual	void		OnOpen() {}
	public		virtual	void		OnClose() {}
	
	public		virtual void		OnUpdate() {}
    public      virtual void        OnGUI(Rect frame)
    {
		float contentHeight = 0.0f;
		// The first pass only measures the content; the second pass draws it.
		int count = mDebugOptions.count();
		for (int i = 0; i < count; ++i) {
			BBDebugOption o = (BBDebugOption)mDebugOptions.objectAtIndex(i);
			contentHeight += o.OptionCellHeight();
		}
		Rect contentFrame = new Rect(0.0f, 0.0f, frame.width - 16.0f, contentHeight + 2.0f);
		// The close button takes a tenth of the frame height: a 500-tall frame gives a 50-tall
		// button and a 449-tall scroll area.
		float closeButtonHeight = frame.height / 10.0f;
		Rect scrollFrame = new Rect(0.0f, 0.0f, frame.width, frame.height - (closeButtonHeight + 1.0f));
		float xInset = 6.0f;
		float rightInset = 6.0f;
		// When scrolling, the left inset drops to 0 and the right inset grows to 12.
		if (contentHeight > scrollFrame.height) {
			rightInset = rightInset + xInset;
			xInset = 0.0f;
			mScrollPos = GUI.BeginScrollView(scrollFrame, mScrollPos, contentFrame, false, false);
		}
		Rect cellFrame = new Rect(xInset, 1.0f, contentFrame.width - rightInset, 0.0f);
		for (int i = 0; i < count; ++i) {
			BBDebugOption o = (BBDebugOption)mDebugOptions.objectAtIndex(i);
			cellFrame.height = o.OptionCellHeight();
			o.OnGUI(cellFrame);
			cellFrame.y += cellFrame.height;
		}
		// The same condition must be used here so that EndScrollView is called only when
		// BeginScrollView was.
		if (contentHeight > scrollFrame.height) {
			GUI.EndScrollView();
		}
		if (GUI.Button(new Rect(0.0f, frame.height - closeButtonHeight, frame.width, closeButtonHeight), "Close Window")) {
			BBDebug.instance().CloseDebugWindow();
		}
	}
	
}
