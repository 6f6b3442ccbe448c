using System;
using System.IO;
using System.Text;

namespace MTools
{
	// Writes a little-endian binary file. Strings are an int32 byte count then UTF-8 bytes (what MBinaryReader.ReadString reads).
	public class MBinaryWriter
	{
		private BinaryWriter mWriter;
		
		public MBinaryWriter ()
		{
		}
		
		public MBinaryWriter (string path)
		{
			Open(path, false, true);
		}
		
		// createFolder: make the missing folders of the path; truncate: start the file empty
		public bool Open (string path, bool createFolder, bool truncate)
		{
			Close();
			try {
				if (createFolder) {
					string folder = Path.GetDirectoryName(path);
					if (!string.IsNullOrEmpty(folder)) {
						Directory.CreateDirectory(folder);
					}
				}
				mWriter = new BinaryWriter(new FileStream(path, truncate ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write));
			} catch (Exception) {
				mWriter = null;
			}
			return mWriter != null;
		}
		
		public bool isOpen ()
		{
			return mWriter != null;
		}
		
		public void Close ()
		{
			if (mWriter != null) {
				mWriter.Close();
				mWriter = null;
			}
		}
		
		public int Pos ()
		{
			return (int)mWriter.BaseStream.Position;
		}
		
		public void Seek (int pos)
		{
			mWriter.Seek(pos, SeekOrigin.Begin);
		}
		
		public void Write (int v) { mWriter.Write(v); }
		public void Write (uint v) { mWriter.Write(v); }
		public void Write (short v) { mWriter.Write(v); }
		public void Write (ushort v) { mWriter.Write(v); }
		public void Write (long v) { mWriter.Write(v); }
		public void Write (float v) { mWriter.Write(v); }
		public void Write (byte v) { mWriter.Write(v); }
		
		public void Write (string v)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(v);
			mWriter.Write(bytes.Length);
			mWriter.Write(bytes);
		}
		
		public void WriteCharArrayAsString (string s)
		{
			Write(s);
		}
		
		// the UTF-8 bytes alone, no count
		public void WriteRawString (string s)
		{
			mWriter.Write(Encoding.UTF8.GetBytes(s));
		}
	}
}
