/*
 * Stores every value as a string and parses it on each read with the invariant culture, so '.' is
 * the decimal separator.
 */
using System.Globalization;

namespace MTools
{
	// A single value (a JSON string, number or boolean), read back as the type the caller wants.
	public class MObject
	{
		private string mValue;
		
		public MObject ()
		{
		}
		
		public MObject (string value)
		{
			mValue = value;
		}
		
		public string valueAsString ()
		{
			return mValue;
		}
		
		public int valueAsInt ()
		{
			if (mValue == "true") {
				return 1;
			}
			double d;
			if (double.TryParse(mValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
				// The cast truncates toward zero: "3.9" gives 3 and "-3.9" gives -3; "false" or
				// unparsable text gives 0.
				return (int)d;
			}
			return 0;
		}
		
		public float valueAsFloat ()
		{
			if (mValue == "true") {
				return 1f;
			}
			float f;
			if (float.TryParse(mValue, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
				return f;
			}
			return 0f;
		}
		
		public void setValueAsString (string v)
		{
			mValue = v;
		}
		
		public void setValueAsInt (int v)
		{
			mValue = v.ToString(CultureInfo.InvariantCulture);
		}
		
		public void setValueAsFloat (float v)
		{
			// "R" writes enough digits for valueAsFloat to read back the same float.
			mValue = v.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
