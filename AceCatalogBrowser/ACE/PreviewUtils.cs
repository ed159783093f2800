using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Autodesk.ACE.Utilities
{
    /// <summary>
    /// File formats of a saved preview.
    /// </summary>
    public enum ImageFormatType
    {
        Jpg
    }

    /// <summary>
    /// Previews of DWG files from the thumbnail a DWG file holds.
    /// </summary>
    public static class PreviewUtils
    {
        /// <summary>
        /// Saves the preview of a DWG file, fitted into the size on the background color, as a JPEG file.
        /// </summary>
        public static void SavePreviewImage(string dwgFile, string imageFile, System.Drawing.Size size, ImageFormatType format, System.Drawing.Color background)
        {
            // There is no file when the DWG holds no thumbnail. In that case any existing image
            // file is left as it was.
            BitmapSource preview = GetPreviewBitmapSource(dwgFile, size, background) as BitmapSource;
            if (preview == null)
                return;
            // The preview is always encoded as JPEG. File.Create below overwrites an existing
            // image.
            BitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(preview));
            using (FileStream stream = File.Create(imageFile))
                encoder.Save(stream);
        }

        /// <summary>
        /// The preview of a DWG file fitted into the size on the background color, or null when the file holds none.
        /// </summary>
        public static object GetPreviewBitmapSource(string dwgFile, System.Drawing.Size size, System.Drawing.Color background)
        {
            BitmapSource thumbnail = ReadThumbnail(dwgFile);
            if (thumbnail == null)
                return null;
            // The image is fitted without distortion. For example, a 180x120 thumbnail in 44x44
            // gives scale min(0.244, 0.367) = 0.244, so the image is drawn at 44x29.3 with a 7.3
            // pixel band above and below. A thumbnail smaller than the size is scaled up.
            double scale = Math.Min(size.Width / (double)thumbnail.PixelWidth, size.Height / (double)thumbnail.PixelHeight);
            double width = thumbnail.PixelWidth * scale, height = thumbnail.PixelHeight * scale;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                // The background is filled first so the bands around the fitted image take the
                // given color.
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B)), null,
                                 new Rect(0, 0, size.Width, size.Height));
                dc.DrawImage(thumbnail, new Rect((size.Width - width) / 2, (size.Height - height) / 2, width, height));
            }
            // At 96 DPI one device-independent unit is one pixel, so the bitmap is exactly
            // size.Width by size.Height pixels.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(size.Width, size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            // Freezing makes the bitmap read-only, so other threads can use it.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Reads the thumbnail of a DWG file (R13 and later): the image section the header points to at 0x0D holds
        /// entries (code, start, size); code 2 is a BMP without its file header, code 6 a PNG.
        /// </summary>
        private static BitmapSource ReadThumbnail(string dwgFile)
        {
            if (!File.Exists(dwgFile))
                return null;
            byte[] dwg = File.ReadAllBytes(dwgFile);
            // The 4-byte section pointer at 0x0D must fit: 0x0D + 4 = 0x11.
            if (dwg.Length < 0x11)
                return null;
            // The pointer is read in the machine's byte order, little-endian on Windows. Adding 20
            // skips a 16-byte sentinel and a 4-byte size.
            int section = BitConverter.ToInt32(dwg, 0x0D) + 16 + 4; // after the sentinel and the overall size
            // A zero or negative pointer gives 20 or less, and so does a pointer that overflows
            // int when 20 is added. The count byte must also lie inside the file.
            if (section <= 20 || section >= dwg.Length)
                return null;
            int count = dwg[section];
            // Each entry is 9 bytes: a code byte, a 4-byte start and a 4-byte size. The loop stops
            // at the count or at the end of the file, whichever comes first.
            for (int i = 0, entry = section + 1; i < count && entry + 9 <= dwg.Length; i++, entry += 9)
            {
                int code = dwg[entry], start = BitConverter.ToInt32(dwg, entry + 1), length = BitConverter.ToInt32(dwg, entry + 5);
                // Entries with other codes, or entries that point outside the file, are skipped.
                // The first usable entry is returned.
                if ((code != 2 && code != 6) || start < 0 || length <= 0 || start + length > dwg.Length)
                    continue;
                byte[] image = new byte[length];
                Array.Copy(dwg, start, image, 0, length);
                // A code 2 entry is a bare device-independent bitmap. A decoder needs the file
                // header in front of it.
                if (code == 2)
                    image = AddBitmapFileHeader(image);
                // OnLoad decodes the whole stream now, so the MemoryStream is not read again
                // later.
                return BitmapFrame.Create(new MemoryStream(image), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            return null;
        }

        /// <summary>
        /// Puts the 14-byte file header before a device-independent bitmap.
        /// </summary>
        private static byte[] AddBitmapFileHeader(byte[] dib)
        {
            // These are BITMAPINFOHEADER fields: header size at 0, bits per pixel at 14, colors
            // used at 32.
            int headerSize = BitConverter.ToInt32(dib, 0), bitCount = BitConverter.ToInt16(dib, 14), colorsUsed = BitConverter.ToInt32(dib, 32);
            // The palette holds 4 bytes per color. For example, 8 bits with colorsUsed 0 gives 256
            // * 4 = 1024 bytes, and 24 bits gives 0. With a 40-byte header and an 8-bit palette,
            // pixel data starts at 14 + 40 + 1024 = 1078.
            int paletteSize = (colorsUsed != 0 ? colorsUsed : bitCount <= 8 ? 1 << bitCount : 0) * 4;
            byte[] bmp = new byte[14 + dib.Length];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            // The total file size goes at offset 2, and the offset of the pixel data goes at 10.
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(14 + headerSize + paletteSize).CopyTo(bmp, 10);
            dib.CopyTo(bmp, 14);
            return bmp;
        }
    }
}
