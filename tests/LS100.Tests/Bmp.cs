using System;
using System.IO;

namespace Scanners.LS100.Tests
{
    // A BMP file read back, rows bottom-up as the stand-in and the feeder write them.
    internal class Bmp
    {
        private readonly byte[] data;

        public Bmp(string path)
        {
            data = File.ReadAllBytes(path);
        }

        /// <summary>
        /// Offsets 18, 22 and 28 are the width, height and bit count of the standard BMP info
        /// header.
        /// </summary>
        public int Width => BitConverter.ToInt32(data, 18);

        public int Height => BitConverter.ToInt32(data, 22);

        public int Bits => BitConverter.ToInt16(data, 28);

        // The pixel at x, y from the top left: 0xRRGGBB in 24 bits, else its palette index.
        public int Pixel(int x, int y)
        {
            // Pixel data starts at the offset stored at 10, and rows are padded to 4 bytes: 6
            // pixels of 24 bits take (144 + 31) / 32 * 4 = 20 bytes.
            int row = BitConverter.ToInt32(data, 10) + (Height - 1 - y) * ((Width * Bits + 31) / 32 * 4);
            if (Bits == 24)
            {
                // Samples are stored blue, green, red.
                return data[row + 3 * x + 2] << 16 | data[row + 3 * x + 1] << 8 | data[row + 3 * x];
            }
            // In 1 bit per pixel the leftmost pixel is the highest bit.
            return Bits == 8 ? data[row + x] : data[row + x / 8] >> (7 - x % 8) & 1;
        }
    }
}
