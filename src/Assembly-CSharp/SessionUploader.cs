/*
 * Posts a byte array as a "text/csv" file field named "file", waits on the request in a coroutine,
 * and then calls back with the outcome and this component.
 */
using System;
using System.Collections;
using UnityEngine;

// Posts one session file to the session server as a form upload, then reports back.
public class SessionUploader : MonoBehaviour
{
	public delegate void UploadCallback(bool success, SessionUploader su);
	
	public void UploadData(UploadCallback cb, byte[] data, string path, string fileName)
	{
		StartCoroutine(Upload(cb, data, path, fileName));
	}
	
	private IEnumerator Upload(UploadCallback cb, byte[] data, string path, string fileName)
	{
		WWWForm form = new WWWForm();
		form.AddBinaryData("file", data, fileName, "text/csv");
		
		WWW www = new WWW(path, form);
		while(!www.isDone)
		{
			yield return null;
		}
		
		// Success means an empty error string; the callback runs after Dispose, so it receives
		// only the flag.
		bool success = String.IsNullOrEmpty(www.error);
		if(!success)
		{
			Debug.Log("SessionUploader: " + fileName + " failed: " + www.error);
		}
		www.Dispose();
		
		if(cb != null)
		{
			cb(success, this);
		}
	}
}
