/*
 * Checks each DeviceManager call against the two-document feeder, using replies, saved files and
 * pixel values. Each test feeds documents through Feed or OpenAndFeed, reads images by handle and
 * saves them as BMP through Save. It then compares the read-back pixels with the feeder files
 * through AssertPixels, or reads a TIFF's page compressions through TiffCompressions. Close runs
 * in the constructor and in Dispose, so every test starts and ends with the scanner closed. Tests
 * run one at a time, so no test sees another's open scanner or fed documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scanners.LS100.Tests
{
    // The jobs of DeviceManager, through the LSApi stand-in and the feeder folder beside the tests:
    // a.bmp (6 x 5, a black border around its front) with a.back.bmp (3 x 2), then b.bmp.
    public class DeviceManagerTests : IDisposable
    {
        private const ExecutionMode Mode = ExecutionMode.SUSPENSIVE;
        private readonly DeviceManager manager = new DeviceManager();
        /// <summary>
        /// A fresh temporary folder per test holds the files it saves; Dispose deletes it with its
        /// contents.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public DeviceManagerTests()
        {
            // The reply is ignored: a scanner that was already closed just answers OPEN_NOT_DONE.
            manager.Close(0, Mode);
        }

        public void Dispose()
        {
            manager.Close(0, Mode);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// DocHandle sets nrDoc to the fed document's number, 1 for a.bmp and 2 for b.bmp.
        /// </summary>
        private ReplyCode Feed(ScanMode scanMode, ref uint nrDoc)
        {
            return manager.DocHandle(0, Mode, FrontStampOption.NO_STAMP, PrintValidateOption.NO, ReadCodeLineOption.MICR,
                SideImageOption.ALL, scanMode, FeedOption.AUTOFEED, SorterMode.HOLD_DOCUMENT, WaitOption.NO,
                BeepSoundOption.NO, ref nrDoc, 0, 0);
        }

        // Opens the scanner and feeds the first document.
        private void OpenAndFeed(ScanMode scanMode)
        {
            uint nrDoc = 0;
            Assert.Equal(ReplyCode.OK, manager.Open(0, 0, Mode, out short handle));
            Assert.Equal(ReplyCode.OK, Feed(scanMode, ref nrDoc));
        }

        private int ReadFront(ClearBlackOption clearBlack)
        {
            int front = 0, back = 0;
            // Document 1 is the first one fed; only the front is asked for, so back is not used.
            Assert.Equal(ReplyCode.OK, manager.ReadImage(0, Mode, clearBlack, SideImageOption.FRONT, 1, ref front, ref back, 0, 0));
            return front;
        }

        private Bmp Save(int image)
        {
            // The file is named after the handle's value, so images saved in one test don't
            // overwrite each other.
            string path = Path.Combine(folder, image + ".bmp");
            Assert.Equal(ReplyCode.OK, manager.SaveDIB(0, Mode, image, path));
            return new Bmp(path);
        }

        // The image holds the feeder file's pixels from left, top on.
        private static void AssertPixels(string feederFile, int left, int top, Bmp image)
        {
            var expected = new Bmp(Path.Combine("feeder", feederFile));
            // The loops run over the saved image's size. For a 4 x 3 image compared from 1, 1, x
            // runs 1..4 and y runs 1..3 of the feeder file.
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Assert.Equal(expected.Pixel(left + x, top + y), image.Pixel(x, y));
                }
            }
        }

        private static string Text(byte[] buffer)
        {
            return Encoding.ASCII.GetString(buffer).TrimEnd('\0');
        }

        // The compression of each page of a little-endian TIFF file.
        private static List<int> TiffCompressions(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            var compressions = new List<int>();
            // The first page's directory offset sits at byte 4 of the header. Each directory is a
            // two-byte entry count, then 12-byte entries, then the next directory's offset, where
            // 0 ends the chain.
            for (int offset = BitConverter.ToInt32(data, 4); offset != 0; )
            {
                int count = BitConverter.ToUInt16(data, offset);
                for (int entry = offset + 2; entry < offset + 2 + 12 * count; entry += 12)
                {
                    // Tag 259 is the TIFF Compression tag; its short value sits at byte 8 of the
                    // entry.
                    if (BitConverter.ToUInt16(data, entry) == 259)
                    {
                        compressions.Add(BitConverter.ToUInt16(data, entry + 8));
                    }
                }
                offset = BitConverter.ToInt32(data, offset + 2 + 12 * count);
            }
            return compressions;
        }

        [Fact]
        public void OpenAndCloseAndDeviceCallsWhenClosed()
        {
            Assert.Equal(ReplyCode.OK, manager.Open(0, 0, Mode, out short handle));
            // A successful open returns a non-zero handle.
            Assert.NotEqual(0, handle);
            Assert.Equal(ReplyCode.ALREADY_OPEN, manager.Open(0, 0, Mode, out handle));
            Assert.Equal(ReplyCode.OK, manager.Close(0, Mode));
            Assert.Equal(ReplyCode.OPEN_NOT_DONE, manager.Close(0, Mode));
            // Device calls other than Open answer OPEN_NOT_DONE once the scanner is closed.
            Assert.Equal(ReplyCode.OPEN_NOT_DONE, manager.PeriphStatus(0, out byte senseKey, out byte sensorStatus));
        }

        [Fact]
        public void IdentifyGivesTheModel()
        {
            var model = new byte[64];
            manager.Open(0, 0, Mode, out short handle);
            Assert.Equal(ReplyCode.OK, manager.Identify(0, Mode, new byte[64], model, new byte[64], new byte[64], new byte[64]));
            Assert.Equal("LS100", Text(model));
        }

        [Fact]
        public void PeriphStatusTellsAFullFeederFromAnEmptyOne()
        {
            uint nrDoc = 0;
            manager.Open(0, 0, Mode, out short handle);
            Assert.Equal(ReplyCode.OK, manager.PeriphStatus(0, out byte senseKey, out byte sensorStatus));
            // With documents waiting, the sense key is OK and the sensor status is 1. After both
            // documents are fed, the call itself still answers OK, but reports FEEDEREMPTY with
            // sensor status 0.
            Assert.Equal(((byte)ReplyCode.OK, (byte)1), (senseKey, sensorStatus));
            Feed(ScanMode.SM_BW, ref nrDoc);
            Feed(ScanMode.SM_BW, ref nrDoc);
            Assert.Equal(ReplyCode.OK, manager.PeriphStatus(0, out senseKey, out sensorStatus));
            Assert.Equal(((byte)ReplyCode.FEEDEREMPTY, (byte)0), (senseKey, sensorStatus));
        }

        [Fact]
        public void ResetForgetsTheDocumentAndTestWantsType48()
        {
            int length = 64;
            OpenAndFeed(ScanMode.SM_BW);
            Assert.Equal(ReplyCode.OK, manager.Reset(0, Mode));
            // Reset drops the fed document, so reading its codeline is out of sequence; length
            // serves as both the length and the reserved argument.
            Assert.Equal(ReplyCode.CMDSEQUENCEERROR, manager.ReadCodeLine(0, Mode, new byte[64], ref length, null, ref length));
            Assert.Equal(ReplyCode.INVALID_TYPE_CMD, manager.Test(0, 49, 0));
        }

        [Fact]
        public void DocHandleFeedsEachDocumentThenAnswersFeederEmpty()
        {
            uint nrDoc = 0;
            manager.Open(0, 0, Mode, out short handle);
            Assert.Equal(ReplyCode.OK, Feed(ScanMode.SM_256GR200, ref nrDoc));
            Assert.Equal(1u, nrDoc);
            Assert.Equal(ReplyCode.OK, Feed(ScanMode.SM_256GR200, ref nrDoc));
            Assert.Equal(2u, nrDoc);
            // The feeder holds two documents, so the third feed finds it empty.
            Assert.Equal(ReplyCode.FEEDEREMPTY, Feed(ScanMode.SM_256GR200, ref nrDoc));
        }

        [Fact]
        public void ReadCodeLineGivesTheDocumentsCodeline()
        {
            var codeline = new byte[64];
            int length = codeline.Length, reserved = 0;
            OpenAndFeed(ScanMode.SM_BW);
            Assert.Equal(ReplyCode.OK, manager.ReadCodeLine(0, Mode, codeline, ref length, null, ref reserved));
            Assert.Equal("<0123456789< 12345<", Text(codeline));
            // length comes back as the codeline's 19 characters.
            Assert.Equal(19, length);
            codeline = new byte[5];
            length = codeline.Length;
            // Only four characters land in the five-byte buffer, leaving its last byte zero, and
            // the reply is DATATRUNC.
            Assert.Equal(ReplyCode.DATATRUNC, manager.ReadCodeLine(0, Mode, codeline, ref length, null, ref reserved));
            Assert.Equal("<012", Text(codeline));
        }

        [Fact]
        public void ReadImageGivesTheFeedersFrontAndBack()
        {
            int front = 0, back = 0;
            OpenAndFeed(ScanMode.SM_COLOR_200);
            Assert.Equal(ReplyCode.OK, manager.ReadImage(0, Mode, ClearBlackOption.NO, SideImageOption.ALL, 1, ref front, ref back, 0, 0));
            Bmp frontBmp = Save(front), backBmp = Save(back);
            // The back image is the 3 x 2 a.back.bmp, read along with the 6 x 5 front.
            Assert.Equal((6, 5), (frontBmp.Width, frontBmp.Height));
            AssertPixels("a.bmp", 0, 0, frontBmp);
            Assert.Equal((3, 2), (backBmp.Width, backBmp.Height));
            AssertPixels("a.back.bmp", 0, 0, backBmp);
        }

        [Fact]
        public void ReadImageWithClearBlackTrimsTheBorderDarkerThanTheThreshold()
        {
            OpenAndFeed(ScanMode.SM_COLOR_200);
            Assert.Equal(ReplyCode.OK, manager.SetThresholdClearBlack(0, Mode, 64));
            Bmp trimmed = Save(ReadFront(ClearBlackOption.YES));
            // With threshold 64 the one-pixel black border is cut from every side, so 6 x 5
            // becomes 4 x 3, starting at 1, 1 of a.bmp.
            Assert.Equal((4, 3), (trimmed.Width, trimmed.Height));
            AssertPixels("a.bmp", 1, 1, trimmed);
            Assert.Equal(ReplyCode.OK, manager.SetThresholdClearBlack(0, Mode, 0));
            // With threshold 0 no pixel counts as darker, so nothing is trimmed and the width
            // stays 6.
            Assert.Equal(6, Save(ReadFront(ClearBlackOption.YES)).Width);
        }

        [Fact]
        public void ReadImagePieceGivesTheRectangleAsked()
        {
            int piece = 0;
            OpenAndFeed(ScanMode.SM_COLOR_200);
            // The arguments 2, 1, 3, 2 give a 3 x 2 piece starting at x 2, y 1.
            Assert.Equal(ReplyCode.OK, manager.ReadImagePiece(0, Mode, SideImageOption.FRONT, 1, 2, 1, 3, 2, ref piece));
            Bmp pieceBmp = Save(piece);
            Assert.Equal((3, 2), (pieceBmp.Width, pieceBmp.Height));
            AssertPixels("a.bmp", 2, 1, pieceBmp);
            // A piece at 4, 3 of size 3 x 3 would reach x 7 and y 6, past the 6 x 5 front, so it
            // is refused.
            Assert.Equal(ReplyCode.INVALID_COORDINATE, manager.ReadImagePiece(0, Mode, SideImageOption.FRONT, 1, 4, 3, 3, 3, ref piece));
        }

        [Fact]
        public void ReadBadgeGivesTheBadgesData()
        {
            var badge = new byte[64];
            short length = 0;
            manager.Open(0, 0, Mode, out short handle);
            // length is set by ref to the badge data's length. A two-track format and an unknown
            // one, 0x21, are told apart by the reply.
            Assert.Equal(ReplyCode.OK, manager.ReadBadge(0, Mode, FormatBadge.FORMAT_IATA, 64, badge, ref length));
            Assert.Equal("%B1234567890^LS100^2612?", Encoding.ASCII.GetString(badge, 0, length));
            Assert.Equal(ReplyCode.OK, manager.ReadBadge(0, Mode, FormatBadge.FORMAT_ABA, 64, badge, ref length, 1000));
            Assert.Equal("%B1234567890^LS100^2612?", Encoding.ASCII.GetString(badge, 0, length));
            Assert.Equal(ReplyCode.INVALID_BADGE_TRACK, manager.ReadBadge(0, Mode, (FormatBadge)0x21, 64, badge, ref length));
        }

        [Fact]
        public void FreeImageFreesTheHandleOnce()
        {
            OpenAndFeed(ScanMode.SM_BW);
            int front = ReadFront(ClearBlackOption.NO);
            Assert.Equal(ReplyCode.OK, manager.FreeImage(0, front));
            // Freeing the same handle again is refused, so each handle can be freed only once.
            Assert.Equal(ReplyCode.INVALID_HANDLE, manager.FreeImage(0, front));
        }

        [Fact]
        public void ConvertImageToBWGivesBlackWhereDarkAndWhiteWhereLight()
        {
            int bw = 0, bwEx = 0;
            OpenAndFeed(ScanMode.SM_COLOR_200);
            int front = ReadFront(ClearBlackOption.NO);
            Assert.Equal(ReplyCode.OK, manager.ConvertImageToBW(0, Mode, ConvertionAlgorithm.NODITHERING, front, ref bw));
            Assert.Equal(ReplyCode.OK, manager.ConvertImageToBWEx(0, Mode, ConvertionAlgorithm.CTS, front, ref bwEx, 0, 0));
            // Both conversions must give a 1-bit image with the same pixel results.
            foreach (Bmp image in new[] { Save(bw), Save(bwEx) })
            {
                Assert.Equal(1, image.Bits);
                // The black border, white, grey 100, red of grey 80, grey 128 and grey 127.
                Assert.Equal(new[] { 0, 1, 0, 0, 1, 0 }, new[] { image.Pixel(0, 0), image.Pixel(1, 1), image.Pixel(2, 1), image.Pixel(4, 1), image.Pixel(1, 3), image.Pixel(2, 3) });
            }
            // A 1-bit image can't be converted again, and algorithm 3 is not accepted.
            Assert.Equal(ReplyCode.INVALID_IMAGE_FORMAT, manager.ConvertImageToBW(0, Mode, ConvertionAlgorithm.CTS, bw, ref bwEx));
            Assert.Equal(ReplyCode.INVALID_METHOD, manager.ConvertImageToBW(0, Mode, (ConvertionAlgorithm)3, front, ref bw));
        }

        [Fact]
        public void BrightnessAndContrastMoveEachSampleWithin0To255()
        {
            int brighter = 0, stronger = 0;
            OpenAndFeed(ScanMode.SM_256GR200);
            int front = ReadFront(ClearBlackOption.NO);
            Assert.Equal(ReplyCode.OK, manager.ImageBrightness(0, Mode, front, 60, ref brighter));
            Bmp image = Save(brighter);
            // Brightness 60 lifts grey 100 to 160, while white stays clipped at 255.
            Assert.Equal((160, 255), (image.Pixel(2, 1), image.Pixel(1, 1)));
            Assert.Equal(ReplyCode.OK, manager.ImageContrast(0, Mode, front, 50, ref stronger));
            image = Save(stronger);
            // Contrast 50 moves grey 100 down to 86, and leaves black at 0 and white at 255.
            Assert.Equal((86, 0, 255), (image.Pixel(2, 1), image.Pixel(0, 0), image.Pixel(1, 1)));
            // Changes outside the accepted range, such as 256 for brightness or -101 for contrast,
            // are refused.
            Assert.Equal(ReplyCode.INVALID_NCHANGE, manager.ImageBrightness(0, Mode, front, 256, ref brighter));
            Assert.Equal(ReplyCode.INVALID_NCHANGE, manager.ImageContrast(0, Mode, front, -101, ref stronger));
        }

        [Fact]
        public void SaveJPEGWritesAJpegFile()
        {
            string path = Path.Combine(folder, "front.jpg");
            OpenAndFeed(ScanMode.SM_COLOR_200);
            int front = ReadFront(ClearBlackOption.NO);
            Assert.Equal(ReplyCode.OK, manager.SaveJPEG(0, Mode, front, 90, path));
            // A JPEG file begins with the bytes FF D8 FF.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, File.ReadAllBytes(path)[..3]);
            // Quality 0 is refused.
            Assert.Equal(ReplyCode.INVALID_QUALITY, manager.SaveJPEG(0, Mode, front, 0, path));
        }

        [Fact]
        public void SaveTIFFWritesAndAppendsGroup4PagesOfBlackAndWhiteOnly()
        {
            int bw = 0;
            string path = Path.Combine(folder, "scans.tif");
            OpenAndFeed(ScanMode.SM_256GR200);
            int front = ReadFront(ClearBlackOption.NO);
            manager.ConvertImageToBW(0, Mode, ConvertionAlgorithm.NODITHERING, front, ref bw);
            Assert.Equal(ReplyCode.OK, manager.SaveTIFF(0, Mode, bw, path, FileType.CCITT_GROUP4, SaveMode.OVERWRITE, 1));
            Assert.Equal(ReplyCode.OK, manager.SaveTIFF(0, Mode, bw, path, FileType.CCITT_GROUP4, SaveMode.APPEND, 2));
            // OVERWRITE makes page 1 and APPEND adds page 2; both carry compression 4, Group 4.
            Assert.Equal(new List<int> { 4, 4 }, TiffCompressions(path));
            // A grey image is refused, since Group 4 pages hold black and white only.
            Assert.Equal(ReplyCode.INVALID_IMAGE_FORMAT, manager.SaveTIFF(0, Mode, front, path, FileType.CCITT_GROUP4, SaveMode.OVERWRITE, 1));
        }
    }
}
