/*
 * Declares the option and reply enums for the LS100 scanner wrapper. Every numeric value here is
 * sent to, or read back from, the native LSApi.dll calls in DeviceManager. DeviceManager casts the
 * option enums to the int, short or byte widths that the native signatures take, and casts each
 * native result to ReplyCode. Most members have explicit numbers, so editing a value changes what
 * the device receives.
 */
namespace Scanners.LS100
{
    /// <summary>
    /// Every public DeviceManager method casts the native short or int result straight to this
    /// type. A C# enum cast does not check membership, so an unlisted native value such as 7 or 13
    /// still comes back as a ReplyCode holding that raw number, and ToString prints the number.
    /// Values fall into bands: -1309 to -1301, -1207 to -1201 and -1108 to -1101 grouped by prefix,
    /// then -89 to -1, zero for OK, and small positives up to 19.
    /// </summary>
    public enum ReplyCode
    {
        PDF_OPENFILE_ERROR = -1309,
        PDF_RIGHTIND_ERROR = -1308,
        PDF_LEFTIND_ERROR = -1307,
        PDF_STOP_NOTFOUND = -1306,
        PDF_START_NOTFOUND = -1305,
        PDF_MEMORY_ERROR = -1304,
        PDF_BITMAP_FORMAT_ERROR = -1303,
        PDF_READBMP_ERROR = -1302,
        PDF_NOT_DECODABLE = -1301,
        BARCODE_STOP_NOTFOUND = -1207,
        BARCODE_START_NOTFOUND = -1206,
        BARCODE_MEMORY_ERROR = -1205,
        BARCODE_READBMP_ERROR = -1204,
        BARCODE_OPENFILE_ERROR = -1203,
        BARCODE_NOT_DECODABLE = -1202,
        BARCODE_GENERIC_ERROR = -1201,
        DECODE_ILLEGAL_USE = -1108,
        DECODE_INVALID_BITMAP = -1107,
        DECODE_DATA_TRUNC = -1106,
        DECODE_SYSTEM_ERROR = -1105,
        DECODE_INVALID_CODELINE_TYPE = -1104,
        DECODE_INVALID_OPTION = -1103,
        DECODE_INVALID_COORDINATE = -1102,
        DECODE_FONT_NOT_PRESENT = -1101,
        IMAGE_NOT_200_DPI = -89,
        INVALID_BADGE_TIMEOUT = -86,
        DOUBLE_LEAFING_ERROR = -85,
        CONTRAST_ERROR = -83,
        BRIGHTNESS_ERROR = -82,
        INVALID_NCHANGE = -81,
        PERIPHERAL_RESERVED = -80,
        R0TATE_ERROR = -78,
        INVALID_DEGREE = -77,
        INVALID_VALUE = -72,
        INVALID_NRWINDOWS = -71,
        UNIT_PARAM = -68,
        INVALID_SAVEIMAGE = -67,
        CALIBRATION_FAILED = -66,
        INVALID_METHOD = -65,
        READ_TIMEOUT_EXPIRED = -64,
        OPEN_FILE_ERROR_OR_NOT_FOUND = -63,
        INVALID_ANSWER = -62,
        MISSING_BUFFER_HISTORY = -61,
        INVALID_CMD_HISTORY = -60,
        READ_IMAGE_FAILED = -59,
        STRINGS_TOO_LONGS = -58,
        INVALID_FORMAT = -57,
        INVALID_SIZEH_VALUE = -56,
        INVALID_ORIGIN_MEASURES = -55,
        INVALID_POLO_FILTER = -54,
        MISSING_HANDLE_VARIABLE = -53,
        INVALID_COORDINATE = -52,
        INVALID_FILEFORMAT = -51,
        INVALID_QUALITY = -50,
        MISSING_FILENAME = -49,
        INVALID_BADGE_TRACK = -48,
        INVALID_SORTER_PARAM = -47,
        INVALID_FEEDER_PARAM = -46,
        INVALID_BEEP_PARAM = -45,
        INVALID_SCANMODE = -44,
        MISSING_NRIMAGE = -43,
        INVALID_CODELINE_TYPE = -42,
        INVALID_VALIDATE = -41,
        INVALID_WAITTIMEOUT = -40,
        INVALID_FRONTSTAMP = -39,
        INVALID_NRIMAGE = -38,
        INVALID_PAGE_NUMBER = -37,
        INVALID_SAVEMODE = -36,
        INVALID_TYPE = -35,
        MISSING_IMAGE = -34,
        INVALID_SIDE = -33,
        INVALID_CLEARBLACK = -32,
        INVALID_TYPE_CMD = -31,
        OPEN_NOT_DONE = -30,
        INVALID_BARCODE_TYPE = -29,
        INVALID_IMAGE_FORMAT = -28,
        INVALID_IMAGE = -27,
        INVALID_LIBRARY = -26,
        _ERROR = -25,
        DOCUMENT_NOT_SUPPORTED = -24,
        FUNCTION_NOT_AVAILABLE = -23,
        IMAGE_NOT_PRESENT = -22,
        IMAGE_NO_FILMED = -21,
        IMAGE_NO_MORE_AVAILABLE = -20,
        TIFFERROR = -19,
        BMP_ERROR = -18,
        NO_LIBRARY_LOAD = -17,
        INVALID_HANDLE = -16,
        IMAGEOVERWRITE = -15,
        NOTUSED = -14,
        CMDSEQUENCEERROR = -13,
        JPEGERROR = -12,
        EXECCMD = -11,
        DATALOST = -10,
        INVALIDCMD = -9,
        TARGET_BUSY = -8,
        BOURRAGE = -7,
        RESERVERR = -6,
        PERIFOFFON = -5,
        HARDERR = -4,
        PERIFNOTFOUND = -3,
        USBERR = -2,
        SERVERSYSERR = -1,
        OK = 0,
        FEEDEREMPTY = 1,
        DATATRUNC = 2,
        DOCPRESENT = 3,
        BADGETIMEOUT = 4,
        ALREADY_OPEN = 5,
        PERIF_BUSY = 6,
        NO_ENDCMD = 8,
        RETRY = 9,
        NO_OTHER_DOCUMENT = 10,
        QUEUEFULL = 11,
        NOSENSE = 12,
        TRY_TO_RESET = 14,
        STRINGTRUNCATED = 15,
        COMMAND_NOT_SUPPORTED = 19
    }

    /// <summary>
    /// Close, Identify, ImageBrightness, ImageContrast, the timeout ReadBadge, ReadImagePiece,
    /// SaveDIB, SaveJPEG and SetThresholdClearBlack cast this to byte and pass it as the native
    /// Type_com argument. The other wrappers pass 0 there or have no such argument. Both values fit
    /// in a byte.
    /// </summary>
    public enum ExecutionMode
    {
        SUSPENSIVE = 83,// 'S'; execution waits until the command is completed
        NOT_SUSPENSIVE = 84,//'T'; execution not suspend
    }

    /// <summary>
    /// DocHandle casts this to int for the FrontStamp argument.
    /// </summary>
    public enum FrontStampOption
    {
        NO_STAMP = 0,
        FRONT_STAMP = 1
    }

    /// <summary>
    /// DocHandle casts this to int for the Validate argument.
    /// </summary>
    public enum PrintValidateOption
    {
        NO = 0,
        YES = 1
    }

    /// <summary>
    /// DocHandle casts this to int for the Codeline argument. The numbers are not consecutive, so a
    /// new member needs its exact native value rather than the next free one.
    /// </summary>
    public enum ReadCodeLineOption 
    {
      NO = 0,
      MICR = 1,
      BARCODE_PDF417 = 2,
      OPTIC = 21,
      MICR_AND_OPTIC = 22,
      SW_OCRA = 65,
      SW_OCRB_NUM = 66,
      SW_OCRB_ALFANUM = 67,
      SW_E13B = 69,
      SW_MULTI_READ = 77,
      CODELINE_TYPE = 78,
      SW_E13B_X_OCRB = 88
    }

    /// <summary>
    /// DocHandle, ReadImage and ReadImagePiece cast this to byte for the Side argument. Every value
    /// is below 256, so the narrowing cast keeps it intact.
    /// </summary>
    public enum SideImageOption
    {
        BACK = 66,
        BACK_BLUE = 67,
        BACK_GREEN = 68,
        BACK_RED = 69,
        FRONT = 70,
        FRONT_BLUE = 71,
        FRONT_GREEN = 72,
        FRONT_RED = 73,
        NONE = 78,
        ALL_GREEN = 87,
        ALL = 88,
        ALL_BLUE = 89,
        ALL_RED = 90
        
    }

    /// <summary>
    /// DocHandle passes this as an int ScanMode argument. The values 7 to 9 are not defined.
    /// </summary>
    public enum ScanMode
    {
        SM_BW = 1,
        SM_16GR100 = 2,
        SM_16GR200 = 3,
        SM_256GR100 = 4,
        SM_256GR200 = 5,
        SM_BW_TIFF = 6,
        SM_COLOR_100 = 10,
        SM_COLOR_200 = 11,
        SM_COLOR_AND_RED_100 = 12,
        SM_COLOR_AND_RED_200 = 13

    }

    /// <summary>
    /// DocHandle passes this as the int Feeder argument.
    /// </summary>
    public enum FeedOption
    {
        AUTOFEED = 0,
        PATHFEED = 1
    }

    /// <summary>
    /// DocHandle passes this as the int Sorter argument. The values jump from 1 to 5.
    /// </summary>
    public enum SorterMode
    {
        HOLD_DOCUMENT = 0,
        SORTER_BAY1 = 1,
        EJECT_DOCUMENT = 5
    }

    /// <summary>
    /// DocHandle passes this as the int BEEP argument.
    /// </summary>
    public enum BeepSoundOption
    {
        NO = 0,
        YES = 1
    }

    /// <summary>
    /// DocHandle passes this as the int WaitTimeOut argument, so that argument carries one of these
    /// two codes rather than a time span.
    /// </summary>
    public enum WaitOption
    {
        NO = 0x47,
        YES = 0x57
    }

    /// <summary>
    /// ReadImage narrows this to the byte ClearBlack argument.
    /// </summary>
    public enum ClearBlackOption
    {
        NO = 0,
        YES = 1
    }

    /// <summary>
    /// SaveTIFF casts this to short for the File_type argument.
    /// </summary>
    public enum FileType
    {
        TIF = 3,
        JPEG = 10,
        BMP = 11,
        CCITT = 25,
        CCITT_GROUP3_1DIM = 27,
        CCITT_GROUP3_2DIM = 28,
        CCITT_GROUP4 = 29
    }

    /// <summary>
    /// The members have no explicit values, so they take 0 to 3 in declaration order: OVERWRITE 0,
    /// APPEND 1, REPLACE 2, INSERT 3. SaveTIFF sends that number as a short, so reordering the
    /// members changes what the device receives.
    /// </summary>
    public enum SaveMode
    {
        OVERWRITE,
        APPEND,
        REPLACE,
        INSERT
    }

    /// <summary>
    /// Both image conversion wrappers cast this to short and pass it as the Method argument.
    /// </summary>
    public enum ConvertionAlgorithm
    {
        CTS = 4,
        CTS_2 = 5,
        NODITHERING = 16,
        FLOYDSTEINDITHERING = 17,
        STUCKIDITHERING = 18,
        BURKESDITHERING = 19,
        SIERRADITHERING = 20,
        STEVENSONARCEDITHERING = 21,
        JARVISDITHERING = 22

        

    }

    /// <summary>
    /// The combined members equal the bitwise OR of the single ones: 0x60 = 0x20 | 0x40, 0xc0 =
    /// 0x40 | 0x80, and 0xe0 = 0x20 | 0x40 | 0x80. Both ReadBadge overloads cast the value to byte,
    /// and every value fits.
    /// </summary>
    public enum FormatBadge
    {
        FORMAT_IATA = 0x20,
        FORMAT_ABA = 0x40,
        FORMAT_IATA_ABA = 0x60,
        FORMAT_MINTS = 0x80,
        FORMAT_ABA_MINTS = 0xc0,
        FORMAT_IATA_ABA_MINTS = 0xe0
    }   
}
