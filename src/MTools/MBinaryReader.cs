/*
 * Loads a whole file into memory on Open and reads little-endian values from it through
 * BinaryReader. Open closes any file already open first. Every read, Pos and Seek needs an open
 * file. Strings and char arrays go through ReadBytes, which checks the count against the bytes
 * left.
 */
using System;
using System.IO;
using System.Text;

namespace MTools
{
	// Reads a little-endian binary file, held in memory. Strings are an int32 byte count then UTF-8 bytes.
	public class MBinaryReader
	{
		private BinaryReader mReader;
		
		public MBinaryReader ()
		{
		}
		
		public MBinaryReader (string path)
		{
			Open(path);
		}
		
		public bool Open (string path)
		{
			Close();
			try {
				// The file is read in one call and then released. Any failure, such as a missing
				// file, leaves the reader closed and makes Open return false.
				mReader = new BinaryReader(new MemoryStream(File.ReadAllBytes(path), false));
			} catch (Exception) {
				mReader = null;
			}
			return mReader != null;
		}
		
		public bool IsOpen ()
		{
			return mReader != null;
		}
		
		public void Close ()
		{
			if (mReader != null) {
				mReader.Close();
				mReader = null;
			}
		}
		
		public int Pos ()
		{
			return (int)mReader.BaseStream.Position;
		}
		
		public void Seek (int pos)
		{
			// Seeking exactly to the length, the end, is allowed; one byte past it throws.
			if (pos < 0 || pos > mReader.BaseStream.Length) {
				throw new EndOfStreamException("MBinaryReader: seek past the end");
			}
			mReader.BaseStream.Position = pos;
		}
		
		public long FileLengthLong ()
		{
			return mReader == null ? 0 : mReader.BaseStream.Length;
		}
		
		public byte ReadByte ()
		{
			return mReader.ReadByte();
		}
		
		public short ReadShort ()
		{
			return mReader.ReadInt16();
		}
		
		public ushort ReadUShort ()
		{
			return mReader.ReadUInt16();
		}
		
		public int ReadInt ()
		{
			return mReader.ReadInt32();
		}
		
		public long ReadLong ()
		{
			return mReader.ReadInt64();
		}
		
		public float ReadFloat ()
		{
			return mReader.ReadSingle();
		}
		
		public float ReadSingle ()
		{
			return mReader.ReadSingle();
		}
		
		public string ReadString ()
		{
			// The int32 count is read before the bytes, so a count of 0 gives an empty string.
			return Encoding.UTF8.GetString(ReadBytes(ReadInt()));
		}
		
		public string ReadCharArrayAsString ()
		{
			return ReadString();
		}
		
		// one byte a char
		public char[] ReadCharArray (int count)
		{
			byte[] bytes = ReadBytes(count);
			char[] chars = new char[count];
			for (int i = 0; i < count; i++) {
				// Each byte becomes the char with the same code, 0..255, with no UTF-8 decoding.
				chars[i] = (char)bytes[i];
			}
			return chars;
		}
		
		private byte[] ReadBytes (int count)
		{
			// A negative count, or one larger than what remains (10 with 6 left), throws before
			// anything is consumed.
			if (count < 0 || count > mReader.BaseStream.Length - mReader.BaseStream.Position) {
				throw new EndOfStreamException("MBinaryReader: read past the end");
			}
			return mReader.ReadBytes(count);
		}
	}
}
