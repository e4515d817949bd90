/*
 * Scans every document the feeder holds into the folder given as the first argument, printing each
 * document's codeline. It opens the scanner and reads its model, then feeds documents until
 * DocHandle stops answering OK. For each document it reads the codeline and both images, and saves
 * the front as a JPEG. It also adds the front in black and white as a Group 4 page of fronts.tif,
 * then frees the image handles. Check reports each failed call, but only DocHandle's reply decides
 * whether scanning goes on.
 */
using System;
using System.IO;
using System.Text;
using Scanners.LS100;

// Scans each document in the feeder into the folder named by the first argument: its front as a
// JPEG, and its front in black and white as a page of one Group 4 TIFF.
class Program
{
    private const ExecutionMode Mode = ExecutionMode.SUSPENSIVE;

    /// <summary>
    /// Prints the call name and reply when the reply is not OK, and returns true only for OK. Most
    /// callers ignore the result, so a failed step is reported and the document's other steps still
    /// run.
    /// </summary>
    private static bool Check(string call, ReplyCode reply)
    {
        if (reply != ReplyCode.OK)
        {
            Console.WriteLine(call + ": " + reply);
        }
        return reply == ReplyCode.OK;
    }

    static void Main(string[] args)
    {
        var scanner = new DeviceManager();
        var model = new byte[64];
        uint nrDoc = 0;
        // args[0] must be given; CreateDirectory leaves an existing folder as it is.
        Directory.CreateDirectory(args[0]);
        Check("Open", scanner.Open(0, 0, Mode, out short handle));
        // Only the second buffer, which receives the model, is kept; its unused bytes stay zero,
        // which the next line trims.
        Check("Identify", scanner.Identify(0, Mode, new byte[64], model, new byte[64], new byte[64], new byte[64]));
        Console.WriteLine("Model: " + Encoding.ASCII.GetString(model).TrimEnd('\0'));
        // nrDoc is updated by ref to the fed document's number, so the first document saves as
        // front1.jpg. The loop ends on the first reply other than OK, such as FEEDEREMPTY once the
        // feeder is out.
        while (Check("DocHandle", scanner.DocHandle(0, Mode, FrontStampOption.NO_STAMP, PrintValidateOption.NO,
            ReadCodeLineOption.MICR, SideImageOption.ALL, ScanMode.SM_256GR200, FeedOption.AUTOFEED,
            SorterMode.HOLD_DOCUMENT, WaitOption.NO, BeepSoundOption.NO, ref nrDoc, 0, 0)))
        {
            var codeline = new byte[256];
            // length goes in as the buffer's capacity and comes back as the codeline's length,
            // which bounds the text printed.
            int length = codeline.Length, reserved = 0, front = 0, back = 0, bw = 0;
            Check("ReadCodeLine", scanner.ReadCodeLine(0, Mode, codeline, ref length, null, ref reserved));
            Console.WriteLine("Document " + nrDoc + ": " + Encoding.ASCII.GetString(codeline, 0, length));
            Check("ReadImage", scanner.ReadImage(0, Mode, ClearBlackOption.NO, SideImageOption.ALL, nrDoc, ref front, ref back, 0, 0));
            Check("SaveJPEG", scanner.SaveJPEG(0, Mode, front, 90, Path.Combine(args[0], "front" + nrDoc + ".jpg")));
            Check("ConvertImageToBW", scanner.ConvertImageToBW(0, Mode, ConvertionAlgorithm.NODITHERING, front, ref bw));
            // The first document overwrites fronts.tif, so a file from an earlier run is replaced,
            // and each later one appends a page numbered by nrDoc.
            Check("SaveTIFF", scanner.SaveTIFF(0, Mode, bw, Path.Combine(args[0], "fronts.tif"), FileType.CCITT_GROUP4,
                nrDoc == 1 ? SaveMode.OVERWRITE : SaveMode.APPEND, (short)nrDoc));
            // All three image handles are freed for each document; back is freed only when
            // ReadImage set it to a non-zero handle.
            Check("FreeImage", scanner.FreeImage(0, front));
            if (back != 0)
            {
                Check("FreeImage", scanner.FreeImage(0, back));
            }
            Check("FreeImage", scanner.FreeImage(0, bw));
        }
        Check("Close", scanner.Close(0, Mode));
    }
}
