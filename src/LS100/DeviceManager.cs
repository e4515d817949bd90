/*
 * Binds functions exported by LSApi.dll through P/Invoke and wraps them in public instance methods
 * that take the enums from this namespace. Each wrapper narrows or widens its enum arguments to
 * the int, short or byte that the native signature declares, fills fixed constants where the
 * wrapper supplies them, and casts the native return value to ReplyCode. The class holds no
 * fields: the window handle, image handles and buffers all travel through parameters. Any ordering
 * between Open, the read and save calls, FreeImage and Close is therefore left to the caller and
 * the native library. Image handles are plain ints written through ref parameters and passed back
 * in later calls.
 */
using System.Runtime.InteropServices;

namespace Scanners.LS100
{
    public class DeviceManager
    {
        [DllImport("LSApi.dll")]
        private static extern short LSAutoDocHandle(
            int HWND,
            byte Type_com,
            int FrontStamp,
            int Validate,
            int Codeline,
            int ScanMode,
            int NumDocument,
            int ClearBlack,
            byte Side,
            int SaveImage,
            string DirectoryFile,
            string BaseFilename,
            int pos_x,
            int pos_y,
            int sizeW,
            int sizeH,
            int Quality,
            int FileFormat,
            int WaitTimeOut,
            int BEEP,
            int SaveMode,
            int PageNumber,
            int OriginMeasureDoc,
            int Reserved2);

        /// <summary>
        /// Takes the same arguments as LSAutoDocHandle, except that the position and size values
        /// are float and there are three reserved ints instead of one.
        /// </summary>
        [DllImport("LSApi.dll")]
        private static extern short LSAutoDocHandleEx(
            int HWND,
            byte Type_com,
            int FrontStamp,
            int Validate,
            int Codeline,
            int ScanMode,
            int NumDocument,
            int ClearBlack,
            byte Side,
            int SaveImage,
            string DirectoryFile,
            string BaseFilename,
            float pos_x,
            float pos_y,
            float sizeW,
            float sizeH,
            int Quality,
            int FileFormat,
            int WaitTimeOut,
            int BEEP,
            int SaveMode,
            int PageNumber,
            int OriginMeasureDoc,
            int Reserved1,
            int Reserved2,
            int Reserved3);

        [DllImport("LSApi.dll")]
        private static extern int LSDisconnect(int HWND, byte Type_com);

        [DllImport("LSApi.dll")]
        private static extern short LSConvertImageToBW(
            int HWND,
            short Method,
            int HWNDImage,
            ref int BWImage,
            short PoloFilter,
            int Reserved);

        [DllImport("LSApi.dll")]
        private static extern short LSConvertImageToBWEx(
            int HWND,
            short Method,
            int HWNDImage,
            ref int BWImage,
            short PoloFilter,
            int Reserved);

        [DllImport("LSApi.dll")]
        private static extern short LSDocHandle(
            int HWND,
            byte Type_com,
            int FrontStamp,
            int Validate,
            int Codeline,
            byte Side,
            int ScanMode,
            int Feeder,
            int Sorter,
            int WaitTimeOut,
            int BEEP,
            ref uint NrDoc,
            int Reserved1,
            int Reserved2);

        [DllImport("LSApi.dll")]
        private static extern short LSFreeImage(int HWND, int himage);

        [DllImport("LSApi.dll")]
        private static extern short LSGetDocData(
            int HWND,
            byte Type_com,
            ref int NrDoc,
            string FilenameFront,
            string FilenameBack,
            string Reser1,
            string Reser2,
            ref int FrontImage,
            ref int BackImage,
            ref int Reser3,
            ref int Reser4,
            string CodelineSW,
            string CodelineHW,
            string Barcode,
            string CodelinesOptical,
            ref int DocToRead,
            ref float ErrorType,
            int Reserved5,
            int Reserved6);

        /// <summary>
        /// The five byte arrays are buffers supplied by the caller, and no length argument goes
        /// with any of them.
        /// </summary>
        [DllImport("LSApi.dll")]
        private static extern short LSIdentify(
            int HWND,
            byte Type_com,
            byte[] lpldPnt,
            byte[] VendorModel,
            byte[] ProductVersion,
            byte[] DecoderExpversion,
            byte[] InkJetVersion);

        [DllImport("LSApi.dll")]
        private static extern short LSImageBrightness(
            int hWnd,
            byte Type_com,
            int HWNDImage,
            int nChange,
            ref int newHWNDImage);

        [DllImport("LSApi.dll")]
        private static extern short LSImageContrast(
            int hWnd,
            byte Type_com,
            int HWNDImage,
            int nChange,
            ref int newHWNDImage);

        [DllImport("LSApi.dll")]
        private static extern short LSLoadMultiStrings(
            int HWND,
            byte Type_com,
            int OffsetStr1,
            byte Reserved1,
            string String1,
            int Length1,
            int OffsetStr2,
            byte Reserved2,
            string String2,
            int Length2,
            int OffsetStr3,
            byte Reserved3,
            string String3,
            int Length3);

        [DllImport("LSApi.dll")]
        private static extern short LSLoadString(
            int HWND,
            byte Type_com,
            byte Format,
            short Lenght,
            string Stringa);

        /// <summary>
        /// Unlike most of these bindings, this one returns int. The out parameter Type_com is what
        /// Open hands back to its caller as handle.
        /// </summary>
        [DllImport("LSApi.dll")]
        private static extern int LSConnect(
            int HWND,
            int Hinst,
            short Perimetral,
            out short Type_com);

        [DllImport("LSApi.dll")]
        private static extern short LSPeripheralStatus(
            int HWND,
            int Hinst,
            out byte SenseKey,
            out byte SensorStatus);

        [DllImport("LSApi.dll")]
        private static extern short LSReadBadge(
            int HWND,
            byte Type_com,
            byte format,
            short max,
            byte[] cad,
            ref short len);

        [DllImport("LSApi.dll")]
        private static extern short LSReadBadgeWithTimeout(
            int HWND,
            byte Type_com,
            byte format,
            short max,
            byte[] cad,
            ref short len,
            int timeout);

        [DllImport("LSApi.dll")]
        private static extern short LSReadCodeline(
            int HWND,
            byte Type_com,
            byte[] Codeline_String,
            ref int Lenght_Codeline,
            byte[] Barcode_String,
            ref int Lenght_Barcode,
            byte[] Optic_String,
            ref int Lenght_Optic);

        [DllImport("LSApi.dll")]
        private static extern short LSReadImage(
            int HWND,
            byte Type_com,
            byte ClearBlack,
            byte Side,
            short ReadMode,
            uint NrDoc,
            ref int FrontImage,
            ref int BackImage,
            int Reserved1,
            int Reserved2);

        /// <summary>
        /// Binds the export LSReadImagePiece under the C# name LSReadImage. Overload resolution
        /// picks between the two LSReadImage declarations by argument list. The nine-argument form
        /// with four shorts and a single ref int reaches this entry point.
        /// </summary>
        [DllImport("LSApi.dll", EntryPoint = "LSReadImagePiece")]
        private static extern short LSReadImage(
            int HWND,
            byte Type_com,
            byte Side,
            uint NrDoc,
            short PosX,
            short PosY,
            short sizeW,
            short sizeH,
            ref int himage);

        [DllImport("LSApi.dll")]
        private static extern short LSReset(
            int HWND,
            byte Type_com);

        [DllImport("LSApi.dll")]
        private static extern short LSSaveDIB(
            int HWND,
            byte Type_com,
            int HWNDImage,
            string File_name);

        [DllImport("LSApi.dll")]
        private static extern short LSSaveJPEG(
            int HWND,
            byte Type_com,
            int HWNDImage,
            int quality,
            string File_name);

        [DllImport("LSApi.dll")]
        private static extern short LSSaveTIFF(
            int HWND,
            int HWNDImage,
            string File_name,
            short File_type,
            short Save_mode,
            short Page_number);

        [DllImport("LSApi.dll")]
        private static extern short LSSetThresholdClearBlack(
            int hwnd,
            byte Type_com,
            byte Threshold);

        /// <summary>
        /// A second LSReset overload taking three ints. Reset and Test both call LSReset with three
        /// arguments, so both reach this declaration and not the two-argument one.
        /// </summary>
        [DllImport("LSApi.dll")]
        private static extern short LSReset(
            int HWND,
            int Hinst,
            int replyCmd);

        [DllImport("LSApi.dll")]
        private static extern short LSWait(
            int HWND,
            ref short replyCmd,
            int Reserved);

        /// <summary>
        /// Narrows Mode to byte as Type_com. LSDisconnect returns int, and that value is cast to
        /// ReplyCode.
        /// </summary>
        public ReplyCode Close(int HWND, ExecutionMode Mode)
        {
            return (ReplyCode)LSDisconnect(HWND, (byte)Mode);
        }

        /// <summary>
        /// eMode is not forwarded, and PoloFilter and Reserved are fixed at 0. bwImage is passed by
        /// ref so the native call can write the resulting image handle into it.
        /// </summary>
        public ReplyCode ConvertImageToBW(int HWND, ExecutionMode eMode, ConvertionAlgorithm method, int hwndImage, ref int bwImage)
        {
            return (ReplyCode)LSConvertImageToBW(HWND, (short)method, hwndImage, ref bwImage, 0, 0);
        }

        /// <summary>
        /// Calls the same binding as ConvertImageToBW, LSConvertImageToBW, but passes poloFilter
        /// and reserved through from the caller.
        /// </summary>
        public ReplyCode ConvertImageToBWEx(int HWND, ExecutionMode eMode, ConvertionAlgorithm method, int hwndImage, ref int bwImage, short poloFilter, int reserved)
        {
            return (ReplyCode)LSConvertImageToBW(HWND, (short)method, hwndImage, ref bwImage, poloFilter, reserved);
        }

        /// <summary>
        /// Type_com is fixed at 0 and eMode is not forwarded. Each option is cast to int except
        /// iSide, which goes as a byte. nrDoc is passed by ref, so the native call can update the
        /// caller's counter.
        /// </summary>
        public ReplyCode DocHandle(int HWND,
                                   ExecutionMode eMode, 
                                   FrontStampOption fStamp , 
                                   PrintValidateOption pValidate, 
                                   ReadCodeLineOption cLine, 
                                   SideImageOption iSide, 
                                   ScanMode mScan , 
                                   FeedOption dFeeder,
                                   SorterMode mSorter,
                                   WaitOption waitTimeOut,
                                   BeepSoundOption bSound,
                                   ref uint nrDoc,
                                   int reserved1,
                                   int reserved2)
        {
            return (ReplyCode)LSDocHandle(HWND, 0, (int)fStamp, (int)pValidate, (int)cLine,
                              (byte)iSide, (int)mScan, (int)dFeeder, (int)mSorter, (int)waitTimeOut, (int)bSound,
                              ref nrDoc, reserved1, reserved2);
        }

        public ReplyCode FreeImage(int HWND, int himage)
        {
            return (ReplyCode)LSFreeImage(HWND, himage);
        }
        /// <summary>
        /// Forwards the caller's buffers unchanged. Each must be allocated before the call, because
        /// no size travels with it.
        /// </summary>
        public ReplyCode Identify(int HWND, ExecutionMode eMode, byte[] lpldPnt,byte[] vendorModel, byte[] productVersion,byte[] decoderExpversion, byte[] inkJetVersion)
        {
            return (ReplyCode)LSIdentify(HWND, (byte)eMode, lpldPnt, vendorModel, productVersion, decoderExpversion, inkJetVersion);
        }

        /// <summary>
        /// hwndImage is passed by value, so this wrapper never changes it. The adjusted image
        /// handle is written through newHwndImage, and the caller then holds both handles.
        /// </summary>
        public ReplyCode ImageBrightness(int HWND, ExecutionMode eMode, int hwndImage, int nChange, ref int newHwndImage)
        {
            return (ReplyCode)LSImageBrightness(HWND, (byte)eMode, hwndImage, nChange, ref newHwndImage);
        }

        /// <summary>
        /// Works like ImageBrightness, but calls LSImageContrast: the original handle goes in by
        /// value and the new one comes out through newHwndImage.
        /// </summary>
        public ReplyCode ImageContrast(int HWND, ExecutionMode eMode, int hwndImage, int nChange, ref int newHwndImage)
        {
            return (ReplyCode)LSImageContrast(HWND, (byte)eMode, hwndImage, nChange, ref newHwndImage);
        }

        /// <summary>
        /// Passes the fixed value 100 as Perimetral, and Mode is not used. handle receives the
        /// Type_com value that LSConnect writes through its out parameter.
        /// </summary>
        public ReplyCode Open(int HWND, int hInst, ExecutionMode Mode, out short handle)
        {
            return (ReplyCode)LSConnect(HWND,hInst,100,out handle);
        }

        /// <summary>
        /// Passes 0 as Hinst. Both out bytes are assigned by the native call, so the caller needs
        /// no initial values.
        /// </summary>
        public ReplyCode PeriphStatus(int HWND, out byte senseKey, out byte sensorStatus)
        {
            return (ReplyCode)LSPeripheralStatus(HWND,0,out senseKey, out sensorStatus);
        }

        /// <summary>
        /// Type_com is fixed at 0 and eMode is ignored. maxLength is forwarded with strCode, and
        /// length is passed by ref so the native call can write the count it read.
        /// </summary>
        public ReplyCode ReadBadge(int HWND, ExecutionMode eMode, FormatBadge format, short maxLength, byte[] strCode,ref short length)
        {
            return (ReplyCode)LSReadBadge(HWND, 0, (byte)format, maxLength, strCode, ref length);
        }

        /// <summary>
        /// Unlike the overload above, this one forwards eMode as Type_com and also passes timeout
        /// to LSReadBadgeWithTimeout.
        /// </summary>
        public ReplyCode ReadBadge(int HWND, ExecutionMode eMode, FormatBadge format, short maxLength, byte[] strCode, ref short length, int timeout)
        {
            return (ReplyCode)LSReadBadgeWithTimeout(HWND, (byte)eMode, (byte)format, maxLength, strCode, ref length, timeout);
        }

        /// <summary>
        /// Only codeLine and clLenght reach the caller; reserved1 and reserved2 are not used. The
        /// barcode and optic results land in local 255-byte arrays that are dropped on return. The
        /// same local lenghtAux, starting at 255, is passed by ref for both the barcode length and
        /// the optic length.
        /// </summary>
        public ReplyCode ReadCodeLine(int HWND, ExecutionMode eMode, byte[] codeLine, ref int clLenght, string reserved1, ref int reserved2)
        {
            byte[] barcode = new byte[255];
            byte[] optic = new byte[255];
            int lenghtAux = 255;
            return (ReplyCode)LSReadCodeline(HWND, 0, codeLine, ref clLenght, barcode, ref lenghtAux, optic, ref lenghtAux);
        }

        /// <summary>
        /// Type_com is fixed at 0 and ReadMode at 2. frontImage and backImage are passed by ref, so
        /// the native call can write the image handles for the sides requested in iSide.
        /// </summary>
        public ReplyCode ReadImage(int HWND, ExecutionMode eMode, ClearBlackOption bClear, SideImageOption iSide, uint nrDoc, ref int frontImage, ref int backImage, int reserved1, int reserved2)
        {
            return (ReplyCode)LSReadImage(HWND, 0, (byte)bClear, (byte)iSide, 2, nrDoc, ref frontImage, ref backImage, reserved1, reserved2);
        }

        /// <summary>
        /// Forwards eMode as Type_com. Because of its argument list, this resolves to the
        /// LSReadImage overload bound to the LSReadImagePiece export. The piece handle is written
        /// through himage.
        /// </summary>
        public ReplyCode ReadImagePiece(int HWND, ExecutionMode eMode, SideImageOption iSide, uint nrDoc, short posX, short posY, short sizeW, short sizeH, ref int himage)
        {
            return (ReplyCode)LSReadImage(HWND, (byte)eMode, (byte)iSide, nrDoc, posX, posY, sizeW, sizeH, ref himage);
        }

        /// <summary>
        /// Sends 48 as replyCmd through the three-int LSReset, with Hinst 0. eMode is not used.
        /// </summary>
        public ReplyCode Reset(int HWND, ExecutionMode eMode)
        {
            return (ReplyCode)LSReset(HWND, 0, 48);
        }

        public ReplyCode SaveDIB(int HWND, ExecutionMode eMode, int HWNDImage, string fileName)
        {
            return (ReplyCode)LSSaveDIB(HWND, (byte)eMode, HWNDImage, fileName);
        }

        public ReplyCode SaveJPEG(int HWND, ExecutionMode eMode, int HWNDImage, int quality, string fileName)
        {
            return (ReplyCode)LSSaveJPEG(HWND, (byte)eMode, HWNDImage, quality, fileName);
        }

        /// <summary>
        /// LSSaveTIFF has no Type_com argument, so eMode goes nowhere. fType and mSave are narrowed
        /// to short; for example, SaveMode.APPEND arrives as 1.
        /// </summary>
        public ReplyCode SaveTIFF(int HWND, ExecutionMode eMode, int HWNDImage, string fileName, FileType fType, SaveMode mSave, short pageNumber)
        {
            return (ReplyCode)LSSaveTIFF(HWND, HWNDImage, fileName, (short)fType, (short)mSave, pageNumber);
        }

        /// <summary>
        /// Forwards eMode as Type_com. threshold passes through unchanged as a byte.
        /// </summary>
        public ReplyCode SetThresholdClearBlack(int HWND, ExecutionMode eMode, byte threshold)
        {
            return (ReplyCode)LSSetThresholdClearBlack(HWND, (byte)eMode, threshold);
        }

        /// <summary>
        /// Calls the same three-int LSReset as Reset, but the caller chooses replyCmd. reserved is
        /// not forwarded.
        /// </summary>
        public ReplyCode Test(int HWND, int replyCmd,int reserved)
        {
            return (ReplyCode)LSReset(HWND,0,replyCmd);
        }
    }
}
