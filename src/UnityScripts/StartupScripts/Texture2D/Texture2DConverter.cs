/*
 * Writes a Texture2D to disk as an uncompressed BMP (Bitmap) or TGA (Targa) file in 16-, 24- or
 * 32-bit color. Each Convert does nothing on a null texture or an empty path. Otherwise it creates
 * the target folder and opens an MBinaryWriter, giving up if the writer did not open. It then
 * writes the header followed by every pixel through a per-format writer delegate. GetPixels
 * returns rows from bottom to top, which is the row order both headers declare, so pixels are
 * written in array order.
 */
using UnityEngine;
using System;
using System.IO;
using MTools;

public class Bitmap : FormatBase
{
    public static void Convert(Texture2D texture, string saveFile, Format format)
    {
        if (texture == null || String.IsNullOrEmpty(saveFile))
        {
            return;
        }

        // Make sure the target folder exists
        string targetFolder = Path.GetDirectoryName(saveFile);
        if (!Directory.Exists(targetFolder))
        {
            Directory.CreateDirectory(targetFolder);
        }

        MBinaryWriter writer = new MBinaryWriter(saveFile);
        if (!writer.isOpen())
        {
            writer.Close();
            writer = null;
            return;
        }

        Color[] pixels = texture.GetPixels();

        // Default us RGB24
        uint bpp = 24;
        uint bytesPerPixel = 3;
        SetPixelFormat pixelWriter = new SetPixelFormat(WriterRGB24);

        if (format == Format.RGB16)
        {
            bpp = 16;
            bytesPerPixel = 2;
            pixelWriter = new SetPixelFormat(WriterRGB16);
        }
        else if (format == Format.RGBA32)
        {
            bpp = 32;
            bytesPerPixel = 4;
            pixelWriter = new SetPixelFormat(WriterRGBA32);
        }

        // Width and Heights
        uint width = (uint)texture.width;
        uint height = (uint)texture.height;

        // Size of the image data
        uint rowPadding = (4 - (width * bytesPerPixel) % 4) % 4;
        uint imageSize = (width * bytesPerPixel + rowPadding) * height;

        // File Header
        writer.Write((byte)'B');
        writer.Write((byte)'M');

        // Size of the file
        uint size = 54 + imageSize;
        writer.Write(size);

        // Reserved field
        writer.Write((int)0);

        // Raw data offset
        uint headerSize = 54;
        writer.Write(headerSize);

        // Info header
        writer.Write(40u);
        writer.Write(width);
        // A positive height marks the rows as stored bottom to top.
        writer.Write(height);
        writer.Write((ushort)1); // Planes
        writer.Write((ushort)bpp);
        writer.Write(0u); //Compression
        writer.Write(imageSize);
        // The four zero ints are the horizontal and vertical resolution and the used and important
        // color counts, completing the 40-byte info header.
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);
        writer.Write(0);

        // Write the rest
        for (long y = 0; y < (long)height; ++y)
        {
            for (long x = 0; x < (long)width; ++x)
            {
                pixelWriter(writer, pixels[x + y * (long)width]);
            }
            for (uint p = 0; p < rowPadding; ++p)
            {
                writer.Write((byte)0);
            }
        }

        writer.Close();
        writer = null;
    }

    private delegate void SetPixelFormat(MBinaryWriter writer, Color pixel);

    /// <summary>
    /// Packs 5 bits per channel: red in bits 10-14, green in 5-9 and blue in 0-4. Full red (1.0
    /// -&gt; 255 -&gt; 31) gives 0x7C00.
    /// </summary>
    static private void WriterRGB16(MBinaryWriter writer, Color pixel)
    {
        ushort r = (byte)((byte)(pixel.r * 255) >> 3);
        ushort g = (byte)((byte)(pixel.g * 255) >> 3);
        ushort b = (byte)((byte)(pixel.b * 255) >> 3);
        ushort index = (ushort)(r << 10);
        index |= (ushort)(g << 5);
        index |= b;
        writer.Write(index);
    }

    /// <summary>
    /// Channels are written in blue, green, red order, as BMP expects. Each float in 0..1 is
    /// truncated, so 0.5 becomes 127.
    /// </summary>
    static private void WriterRGB24(MBinaryWriter writer, Color pixel)
    {
        byte r = (byte)(pixel.r * 255);
        byte g = (byte)(pixel.g * 255);
        byte b = (byte)(pixel.b * 255);
        writer.Write(b);
        writer.Write(g);
        writer.Write(r);
    }

    static private void WriterRGBA32(MBinaryWriter writer, Color pixel)
    {
        byte r = (byte)(pixel.r * 255);
        byte g = (byte)(pixel.g * 255);
        byte b = (byte)(pixel.b * 255);
        byte a = (byte)(pixel.a * 255);

        writer.Write(b);
        writer.Write(g);
        writer.Write(r);
        writer.Write(a);
    }
}

/// <summary>
/// Format selects the pixel layout that Convert writes.
/// </summary>
public class FormatBase
{
    public enum ImageFormat
    {
        PNG,
        TGA,
        BMP,
    }
    public enum Format
    {
        RGB16,
        RGBA16,
        RGB24,
        RGBA32,
    }
    public delegate void SetPixelFormat(MBinaryWriter writer, Color pixel);
}

/// <summary>
/// Targa rows have no padding, and width and height are 16-bit header fields, so they are held as
/// ushort.
/// </summary>
public class Targa : FormatBase
{
    public static void Convert(Texture2D texture, string saveFile, Format format)
    {
        if (texture == null || String.IsNullOrEmpty(saveFile))
        {
            return;
        }

        // Make sure the target folder exists
        string targetFolder = Path.GetDirectoryName(saveFile);
        if (!Directory.Exists(targetFolder))
        {
            Directory.CreateDirectory(targetFolder);
        }

        MBinaryWriter writer = new MBinaryWriter(saveFile);

        if (!writer.isOpen())
        {
            writer.Close();
            writer = null;
            return;
        }

        // Width and Heights
        ushort width = (ushort)texture.width;
        ushort height = (ushort)texture.height;

        // Tga config
        byte imageType = 2;
        byte bpp = 24;
        SetPixelFormat pixelWriter = new SetPixelFormat(WriterRGB24);

        if (format == Format.RGB16 || format == Format.RGBA16)
        {
            bpp = 16;
            pixelWriter = new SetPixelFormat(WriterRGB16);
        }
        else if (format == Format.RGBA32)
        {
            bpp = 32;
            pixelWriter = new SetPixelFormat(WriterRGBA32);
        }

        Color[] pixels = texture.GetPixels();

        // These fields form the fixed 18-byte TGA header. With no ID and no color map, the pixels
        // follow directly.
        writer.Write((byte)0); // IDLength
        writer.Write((byte)0); // ColorMapType
        writer.Write(imageType); // image type
        writer.Write((ushort)0); // Color Map Origin
        writer.Write((ushort)0); // Color Map Length
        writer.Write((byte)0); // Color Map Depth
        writer.Write((ushort)0); // X Origin
        writer.Write((ushort)0); // Y Origin
        writer.Write(width); // Image Width
        writer.Write(height); // image Height
        writer.Write(bpp); // Bits per pixel
        // A descriptor of 0 puts the origin at the bottom left, matching the order of GetPixels.
        writer.Write((byte)0);  //Flags
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                pixelWriter(writer, pixels[x + y * width]);
            }
        }

        writer.Close();
        writer = null;
    }

    /// <summary>
    /// Packs 1 alpha bit above three 5-bit channels. Alpha is set unless it is exactly 0, so an
    /// opaque white pixel gives 0xFFFF.
    /// </summary>
    static private void WriterRGB16(MBinaryWriter writer, Color pixel)
    {
        ushort r = (byte)((byte)(pixel.r * 255) >> 3);
        ushort g = (byte)((byte)(pixel.g * 255) >> 3);
        ushort b = (byte)((byte)(pixel.b * 255) >> 3);
        ushort a = (byte)(pixel.a == 0 ? 0x00 : 0x01);
        ushort index = b;
        index |= (ushort)(g << 5);
        index |= (ushort)(r << 10);
        index |= (ushort)(a << 15);
        writer.Write(index);
    }

    static private void WriterRGB24(MBinaryWriter writer, Color pixel)
    {
        byte r = (byte)(pixel.r * 255);
        byte g = (byte)(pixel.g * 255);
        byte b = (byte)(pixel.b * 255);
        writer.Write(b);
        writer.Write(g);
        writer.Write(r);
    }

    static private void WriterRGBA32(MBinaryWriter writer, Color pixel)
    {
        byte b = (byte)(pixel.b * 255);
        byte g = (byte)(pixel.g * 255);
        byte r = (byte)(pixel.r * 255);
        byte a = (byte)(pixel.a * 255);

        writer.Write(b);
        writer.Write(g);
        writer.Write(r);
        writer.Write(a);
    }
}
