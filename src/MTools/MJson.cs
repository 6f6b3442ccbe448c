/*
 * Parses JSON text with System.Text.Json and converts the element tree recursively into
 * MDictionary, MArray and MObject. The parsed document is disposed once conversion ends, and only
 * the converted copy is kept. Numbers keep their raw text, so MObject parses them only when they
 * are read.
 */
using System;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace MTools
{
	// JSON text as MTools objects: objects become MDictionary, arrays MArray, strings/numbers/booleans MObject, null null.
	public class MJson
	{
		private object mRoot;
		
		public MJson (string text, bool isFile)
		{
			if (isFile) {
				text = System.IO.File.ReadAllText(text);
			}
			// A leading byte order mark is trimmed so parsing starts at the JSON itself; malformed
			// JSON throws out of the constructor.
			using (JsonDocument doc = JsonDocument.Parse(text.TrimStart('\uFEFF'))) {
				mRoot = Convert(doc.RootElement);
			}
		}
		
		public MDictionary GetDictionary ()
		{
			// Null when the root is not a JSON object, for example a top-level array.
			return mRoot as MDictionary;
		}
		
		// <name>.json in the versioned folder; null when it is missing or unreadable
		public static MDictionary LoadVersionedJSONFile (string name, string folder)
		{
			byte[] data = ResourceUtils.GetVersionedFileBytes(name, folder, "json");
			if (data == null) {
				return null;
			}
			try {
				return new MJson(Encoding.UTF8.GetString(data), false).GetDictionary();
			} catch (Exception ex) {
				Debug.Log("MJson: Failed to read " + folder + "/" + name + ": " + ex.Message);
				return null;
			}
		}
		
		private static object Convert (JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				MDictionary dict = new MDictionary();
				foreach (JsonProperty p in e.EnumerateObject()) {
					// Every property is appended, so duplicate names stay as separate entries and
					// objectWithKey returns the first.
					dict.addValue_unsafe(Convert(p.Value), p.Name);
				}
				return dict;
			case JsonValueKind.Array:
				MArray arr = new MArray(e.GetArrayLength());
				foreach (JsonElement item in e.EnumerateArray()) {
					arr.addObject(Convert(item));
				}
				return arr;
			case JsonValueKind.String:
				return new MObject(e.GetString());
			case JsonValueKind.Number:
				return new MObject(e.GetRawText());
			case JsonValueKind.True:
				return new MObject("true");
			case JsonValueKind.False:
				return new MObject("false");
			default:
				return null;
			}
		}
	}
}
