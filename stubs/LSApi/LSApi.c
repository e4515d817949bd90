/* Stand-in for LSApi.dll, the LS100 scanner's native library, which can't be had here. It exports
 * the functions that Scanners.LS100's DeviceManager calls and plays the scanner on a feeder folder
 * (README.md tells its layout); JPEG and TIFF files are written through libjpeg and libtiff. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <jpeglib.h>
#include <tiffio.h>

/* The ReplyCode values it answers. */
enum
{
    OK = 0, FEEDEREMPTY = 1, DATATRUNC = 2, BADGETIMEOUT = 4, ALREADY_OPEN = 5,
    CMDSEQUENCEERROR = -13, INVALID_HANDLE = -16, BMP_ERROR = -18, TIFFERROR = -19,
    IMAGE_NOT_PRESENT = -22, INVALID_IMAGE_FORMAT = -28, OPEN_NOT_DONE = -30, INVALID_TYPE_CMD = -31,
    INVALID_SIDE = -33, INVALID_SAVEMODE = -36, INVALID_SCANMODE = -44, INVALID_BADGE_TRACK = -48,
    INVALID_QUALITY = -50, INVALID_FILEFORMAT = -51, INVALID_COORDINATE = -52,
    OPEN_FILE_ERROR_OR_NOT_FOUND = -63, INVALID_METHOD = -65, INVALID_NCHANGE = -81
};

/* An image of 1, 8 or 24 bits: a byte a sample (0 or 255 for 1 bit), RGB, rows top-down. */
typedef struct
{
    int width, height, bits;
    unsigned char *data;
} Image;

static int connected;
static const char *feeder;
static struct dirent **names; /* the feeder's fronts, NAME.bmp, in name order */
static int nameCount, fed;
static int held; /* a document is held: its kept sides and codeline */
static Image *front, *back;
static char *codeline;
static int threshold = 64;
static Image **table; /* a handle is an index + 1; a freed image leaves NULL */
static int tableCount;

static int channels(const Image *image)
{
    return image->bits == 24 ? 3 : 1;
}

static unsigned char *pixel(const Image *image, int x, int y)
{
    return image->data + ((size_t)y * image->width + x) * channels(image);
}

static Image *newImage(int width, int height, int bits)
{
    Image *image = malloc(sizeof(Image));
    image->width = width;
    image->height = height;
    image->bits = bits;
    image->data = calloc((size_t)width * height * channels(image) + 1, 1);
    return image;
}

static void freeImage(Image *image)
{
    if (image)
    {
        free(image->data);
        free(image);
    }
}

static int addImage(Image *image)
{
    table = realloc(table, (tableCount + 1) * sizeof(Image *));
    table[tableCount++] = image;
    return tableCount;
}

static Image *lookup(int handle)
{
    return handle > 0 && handle <= tableCount ? table[handle - 1] : NULL;
}

static int grey(const Image *image, int x, int y)
{
    const unsigned char *p = pixel(image, x, y);
    return image->bits == 24 ? (299 * p[0] + 587 * p[1] + 114 * p[2]) / 1000 : p[0];
}

/* A new image of the source in 8-bit grey, or in 1 bit: white where grey >= 128. */
static Image *toGrey(const Image *source, int bits)
{
    Image *image = newImage(source->width, source->height, bits);
    for (int y = 0; y < source->height; y++)
        for (int x = 0; x < source->width; x++)
        {
            int level = grey(source, x, y);
            *pixel(image, x, y) = bits == 8 ? level : level >= 128 ? 255 : 0;
        }
    return image;
}

static Image *crop(const Image *source, int left, int top, int width, int height)
{
    Image *image = newImage(width, height, source->bits);
    for (int y = 0; y < height; y++)
        memcpy(pixel(image, 0, y), pixel(source, left, top + y), (size_t)width * channels(source));
    return image;
}

/* Every pixel of the rectangle is darker than the clear-black threshold. */
static int dark(const Image *image, int left, int top, int right, int bottom)
{
    for (int y = top; y < bottom; y++)
        for (int x = left; x < right; x++)
            if (grey(image, x, y) >= threshold)
                return 0;
    return 1;
}

static Image *clearBlack(const Image *image)
{
    int left = 0, top = 0, right = image->width, bottom = image->height;
    while (top < bottom && dark(image, left, top, right, top + 1))
        top++;
    while (bottom > top && dark(image, left, bottom - 1, right, bottom))
        bottom--;
    while (left < right && dark(image, left, top, left + 1, bottom))
        left++;
    while (right > left && dark(image, right - 1, top, right, bottom))
        right--;
    return crop(image, left, top, right - left, bottom - top);
}

static unsigned readLE(const unsigned char *p, int n)
{
    unsigned value = 0;
    while (n--)
        value = value << 8 | p[n];
    return value;
}

static void putLE(unsigned char *p, unsigned value, int n)
{
    for (int i = 0; i < n; i++, value >>= 8)
        p[i] = value & 255;
}

/* Reads an uncompressed 24-bit BMP into an image of the given bits; NULL when it can't. */
static Image *readBmp(const char *path, int bits)
{
    unsigned char header[54];
    Image *image = NULL;
    FILE *file = fopen(path, "rb");
    if (file && fread(header, 1, 54, file) == 54 && header[0] == 'B' && header[1] == 'M'
        && readLE(header + 28, 2) == 24 && readLE(header + 30, 4) == 0 && (int)readLE(header + 18, 4) > 0
        && fseek(file, readLE(header + 10, 4), SEEK_SET) == 0)
    {
        int width = (int)readLE(header + 18, 4), height = (int)readLE(header + 22, 4);
        int topDown = height < 0, stride = (width * 3 + 3) & ~3;
        unsigned char *row = malloc(stride);
        image = newImage(width, abs(height), 24);
        for (int y = 0; image && y < image->height; y++)
        {
            unsigned char *p = pixel(image, 0, topDown ? y : image->height - 1 - y);
            if (fread(row, 1, stride, file) != (size_t)stride)
            {
                freeImage(image);
                image = NULL;
            }
            else
                for (int i = 0; i < 3 * width; i++)
                    p[i] = row[i + 2 - 2 * (i % 3)];
        }
        free(row);
    }
    if (file)
        fclose(file);
    if (image && bits != 24)
    {
        Image *converted = toGrey(image, bits);
        freeImage(image);
        image = converted;
    }
    return image;
}

/* One row as a BMP or TIFF holds it: 1 bit packed, set where white; 24 bits as BGR for BMP. */
static void packRow(const Image *image, int y, unsigned char *row, int size, int bgr)
{
    const unsigned char *p = pixel(image, 0, y);
    memset(row, 0, size);
    for (int x = 0; x < image->width; x++)
        if (image->bits == 1)
            row[x / 8] |= p[x] ? 0x80 >> (x % 8) : 0;
        else if (image->bits == 8)
            row[x] = p[x];
        else
            for (int c = 0; c < 3; c++)
                row[3 * x + c] = p[3 * x + (bgr ? 2 - c : c)];
}

static const char *feederPath(const char *name, const char *suffix)
{
    static char path[4096];
    snprintf(path, sizeof path, "%s/%s%s", feeder, name, suffix);
    return path;
}

/* The first line of a text file, to be freed; NULL when there is no file. */
static char *readLine(const char *path)
{
    char line[1024] = "";
    FILE *file = fopen(path, "rb");
    if (!file)
        return NULL;
    if (!fgets(line, sizeof line, file))
        line[0] = 0;
    fclose(file);
    line[strcspn(line, "\r\n")] = 0;
    return strdup(line);
}

static void forgetDocument(void)
{
    freeImage(front);
    freeImage(back);
    free(codeline);
    front = back = NULL;
    codeline = NULL;
    held = 0;
}

/* The sides a Side value asks for: 1 front, 2 back, 3 both, 0 none, -1 not a side. */
static int sides(int side)
{
    if (side >= 70 && side <= 73)
        return 1;
    if (side >= 66 && side <= 69)
        return 2;
    if (side >= 87 && side <= 90)
        return 3;
    return side == 78 ? 0 : -1;
}

static int isFront(const struct dirent *entry)
{
    size_t length = strlen(entry->d_name);
    return length > 4 && strcmp(entry->d_name + length - 4, ".bmp") == 0
        && !(length > 9 && strcmp(entry->d_name + length - 9, ".back.bmp") == 0);
}

static int compareNames(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

int LSConnect(int hwnd, int hinst, short peripheral, short *typeCom)
{
    if (connected)
        return ALREADY_OPEN;
    feeder = getenv("LS100_FEEDER") ? getenv("LS100_FEEDER") : "feeder";
    nameCount = scandir(feeder, &names, isFront, compareNames);
    if (nameCount < 0)
        nameCount = 0;
    fed = 0;
    connected = 1;
    *typeCom = 1;
    return OK;
}

int LSDisconnect(int hwnd, unsigned char typeCom)
{
    if (!connected)
        return OPEN_NOT_DONE;
    while (nameCount)
        free(names[--nameCount]);
    free(names);
    names = NULL;
    forgetDocument();
    connected = 0;
    return OK;
}

short LSIdentify(int hwnd, unsigned char typeCom, char *identify, char *model, char *productVersion,
                 char *decoderVersion, char *inkJetVersion)
{
    char *empty[] = { identify, decoderVersion, inkJetVersion };
    if (!connected)
        return OPEN_NOT_DONE;
    for (int i = 0; i < 3; i++)
        if (empty[i])
            empty[i][0] = 0;
    if (model)
        strcpy(model, "LS100");
    if (productVersion)
        strcpy(productVersion, "LSApi stand-in 1.0");
    return OK;
}

short LSPeripheralStatus(int hwnd, int hinst, unsigned char *senseKey, unsigned char *sensorStatus)
{
    if (!connected)
        return OPEN_NOT_DONE;
    *senseKey = fed < nameCount ? OK : FEEDEREMPTY;
    *sensorStatus = fed < nameCount;
    return OK;
}

short LSReset(int hwnd, int hinst, int type)
{
    if (!connected)
        return OPEN_NOT_DONE;
    if (type != 48)
        return INVALID_TYPE_CMD;
    forgetDocument();
    return OK;
}

short LSDocHandle(int hwnd, unsigned char typeCom, int frontStamp, int validate, int codelineOption,
                  unsigned char side, int scanMode, int feed, int sorter, int waitTimeOut, int beep,
                  unsigned int *nrDoc, int reserved1, int reserved2)
{
    int kept = sides(side);
    int bits = scanMode == 1 || scanMode == 6 ? 1 : scanMode >= 2 && scanMode <= 5 ? 8
        : scanMode >= 10 && scanMode <= 13 ? 24 : 0;
    char name[256];
    if (!connected)
        return OPEN_NOT_DONE;
    if (fed == nameCount)
        return FEEDEREMPTY;
    if (kept < 0)
        return INVALID_SIDE;
    if (!bits)
        return INVALID_SCANMODE;
    forgetDocument();
    snprintf(name, sizeof name, "%.*s", (int)strlen(names[fed]->d_name) - 4, names[fed]->d_name);
    *nrDoc = ++fed;
    if ((kept & 1 && !(front = readBmp(feederPath(name, ".bmp"), bits)))
        || (kept & 2 && access(feederPath(name, ".back.bmp"), F_OK) == 0
            && !(back = readBmp(feederPath(name, ".back.bmp"), bits))))
    {
        forgetDocument();
        return BMP_ERROR;
    }
    if (codelineOption != 0)
        codeline = readLine(feederPath(name, ".txt"));
    held = 1;
    return OK;
}

short LSReadCodeline(int hwnd, unsigned char typeCom, char *text, int *length, char *barcode, int *barcodeLength,
                     char *optic, int *opticLength)
{
    const char *line = codeline ? codeline : "";
    int size = *length, full = (int)strlen(line);
    if (!connected)
        return OPEN_NOT_DONE;
    if (!held)
        return CMDSEQUENCEERROR;
    if (*barcodeLength > 0)
        barcode[0] = 0;
    if (*opticLength > 0)
        optic[0] = 0;
    *barcodeLength = *opticLength = 0;
    *length = full;
    if (size > 0)
    {
        int n = full < size ? full : size - 1;
        memcpy(text, line, n);
        text[n] = 0;
    }
    return full < size ? OK : DATATRUNC;
}

static int readSide(const Image *side, int clear)
{
    if (!side)
        return 0;
    return addImage(clear == 1 ? clearBlack(side) : crop(side, 0, 0, side->width, side->height));
}

short LSReadImage(int hwnd, unsigned char typeCom, unsigned char clear, unsigned char side, short readMode,
                  unsigned int nrDoc, int *frontImage, int *backImage, int reserved1, int reserved2)
{
    int asked = sides(side);
    if (!connected)
        return OPEN_NOT_DONE;
    if (!held)
        return IMAGE_NOT_PRESENT;
    if (asked < 0)
        return INVALID_SIDE;
    *frontImage = readSide(asked & 1 ? front : NULL, clear);
    *backImage = readSide(asked & 2 ? back : NULL, clear);
    return OK;
}

short LSReadImagePiece(int hwnd, unsigned char typeCom, unsigned char side, unsigned int nrDoc, short x, short y,
                       short width, short height, int *image)
{
    int asked = sides(side);
    const Image *source = asked == 1 ? front : back;
    if (!connected)
        return OPEN_NOT_DONE;
    if (!held)
        return IMAGE_NOT_PRESENT;
    if (asked != 1 && asked != 2)
        return INVALID_SIDE;
    if (!source)
    {
        *image = 0;
        return OK;
    }
    if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source->width || y + height > source->height)
        return INVALID_COORDINATE;
    *image = addImage(crop(source, x, y, width, height));
    return OK;
}

short LSReadBadgeWithTimeout(int hwnd, unsigned char typeCom, unsigned char format, short max, char *data,
                             short *length, int timeout)
{
    char *badge;
    int full, n;
    if (!connected)
        return OPEN_NOT_DONE;
    if (format != 0x20 && format != 0x40 && format != 0x60 && format != 0x80 && format != 0xc0 && format != 0xe0)
        return INVALID_BADGE_TRACK;
    if (!(badge = readLine(feederPath("badge", ".txt"))))
        return BADGETIMEOUT;
    full = (int)strlen(badge);
    n = full < max ? full : max < 0 ? 0 : max;
    memcpy(data, badge, n);
    *length = n;
    free(badge);
    return n < full ? DATATRUNC : OK;
}

short LSReadBadge(int hwnd, unsigned char typeCom, unsigned char format, short max, char *data, short *length)
{
    return LSReadBadgeWithTimeout(hwnd, typeCom, format, max, data, length, 0);
}

short LSSetThresholdClearBlack(int hwnd, unsigned char typeCom, unsigned char value)
{
    if (!connected)
        return OPEN_NOT_DONE;
    threshold = value;
    return OK;
}

short LSFreeImage(int hwnd, int handle)
{
    Image *image = lookup(handle);
    if (!image)
        return INVALID_HANDLE;
    freeImage(image);
    table[handle - 1] = NULL;
    return OK;
}

short LSConvertImageToBW(int hwnd, short method, int handle, int *bwImage, short poloFilter, int reserved)
{
    const Image *image = lookup(handle);
    if (method != 4 && method != 5 && (method < 16 || method > 22))
        return INVALID_METHOD;
    if (!image)
        return INVALID_HANDLE;
    if (image->bits == 1)
        return INVALID_IMAGE_FORMAT;
    *bwImage = addImage(toGrey(image, 1));
    return OK;
}

/* A new image with every sample moved by brightness, or by contrast in percent, within 0..255. */
static short adjust(int handle, int nChange, int limit, int contrast, int *newImage)
{
    const Image *source = lookup(handle);
    Image *image;
    size_t count;
    if (nChange < -limit || nChange > limit)
        return INVALID_NCHANGE;
    if (!source)
        return INVALID_HANDLE;
    if (source->bits == 1)
        return INVALID_IMAGE_FORMAT;
    image = crop(source, 0, 0, source->width, source->height);
    count = (size_t)image->width * image->height * channels(image);
    for (size_t i = 0; i < count; i++)
    {
        int value = contrast ? 128 + (image->data[i] - 128) * (100 + nChange) / 100 : image->data[i] + nChange;
        image->data[i] = value < 0 ? 0 : value > 255 ? 255 : value;
    }
    *newImage = addImage(image);
    return OK;
}

short LSImageBrightness(int hwnd, unsigned char typeCom, int handle, int nChange, int *newImage)
{
    return adjust(handle, nChange, 255, 0, newImage);
}

short LSImageContrast(int hwnd, unsigned char typeCom, int handle, int nChange, int *newImage)
{
    return adjust(handle, nChange, 100, 1, newImage);
}

short LSSaveDIB(int hwnd, unsigned char typeCom, int handle, const char *fileName)
{
    const Image *image = lookup(handle);
    unsigned char header[54] = { 'B', 'M', [14] = 40, [26] = 1 }, *row;
    int colours, stride, offset;
    FILE *file;
    if (!image)
        return INVALID_HANDLE;
    if (!(file = fopen(fileName, "wb")))
        return OPEN_FILE_ERROR_OR_NOT_FOUND;
    colours = image->bits == 24 ? 0 : 1 << image->bits;
    stride = (image->width * image->bits + 31) / 32 * 4;
    offset = 54 + 4 * colours;
    putLE(header + 2, offset + stride * image->height, 4);
    putLE(header + 10, offset, 4);
    putLE(header + 18, image->width, 4);
    putLE(header + 22, image->height, 4);
    putLE(header + 28, image->bits, 2);
    putLE(header + 34, stride * image->height, 4);
    putLE(header + 46, colours, 4);
    fwrite(header, 1, 54, file);
    for (int i = 0; i < colours; i++)
    {
        unsigned char level = i * 255 / (colours - 1), entry[4] = { level, level, level, 0 };
        fwrite(entry, 1, 4, file);
    }
    row = malloc(stride + 1);
    for (int y = image->height - 1; y >= 0; y--)
    {
        packRow(image, y, row, stride, 1);
        fwrite(row, 1, stride, file);
    }
    free(row);
    return fclose(file) == 0 ? OK : OPEN_FILE_ERROR_OR_NOT_FOUND;
}

short LSSaveJPEG(int hwnd, unsigned char typeCom, int handle, int quality, const char *fileName)
{
    const Image *image = lookup(handle);
    struct jpeg_compress_struct info;
    struct jpeg_error_mgr errors;
    FILE *file;
    if (!image)
        return INVALID_HANDLE;
    if (quality < 1 || quality > 100)
        return INVALID_QUALITY;
    if (image->bits == 1)
        return INVALID_IMAGE_FORMAT;
    if (!(file = fopen(fileName, "wb")))
        return OPEN_FILE_ERROR_OR_NOT_FOUND;
    info.err = jpeg_std_error(&errors);
    jpeg_create_compress(&info);
    jpeg_stdio_dest(&info, file);
    info.image_width = image->width;
    info.image_height = image->height;
    info.input_components = channels(image);
    info.in_color_space = image->bits == 24 ? JCS_RGB : JCS_GRAYSCALE;
    jpeg_set_defaults(&info);
    jpeg_set_quality(&info, quality, TRUE);
    jpeg_start_compress(&info, TRUE);
    while (info.next_scanline < info.image_height)
    {
        JSAMPROW row = pixel(image, 0, info.next_scanline);
        jpeg_write_scanlines(&info, &row, 1);
    }
    jpeg_finish_compress(&info);
    jpeg_destroy_compress(&info);
    return fclose(file) == 0 ? OK : OPEN_FILE_ERROR_OR_NOT_FOUND;
}

short LSSaveTIFF(int hwnd, int handle, const char *fileName, short fileType, short saveMode, short pageNumber)
{
    const Image *image = lookup(handle);
    int compression = fileType == 3 ? COMPRESSION_NONE : fileType == 10 ? COMPRESSION_JPEG
        : fileType == 25 ? COMPRESSION_CCITTRLE : fileType == 27 || fileType == 28 ? COMPRESSION_CCITTFAX3
        : fileType == 29 ? COMPRESSION_CCITTFAX4 : -1;
    int size, result = OK;
    unsigned char *row;
    TIFF *tiff;
    if (!image)
        return INVALID_HANDLE;
    if (compression < 0)
        return INVALID_FILEFORMAT;
    if (saveMode != 0 && saveMode != 1)
        return INVALID_SAVEMODE;
    if ((fileType >= 25 && image->bits != 1) || (fileType == 10 && image->bits == 1))
        return INVALID_IMAGE_FORMAT;
    if (!(tiff = TIFFOpen(fileName, saveMode == 1 ? "a" : "w")))
        return OPEN_FILE_ERROR_OR_NOT_FOUND;
    TIFFSetField(tiff, TIFFTAG_IMAGEWIDTH, image->width);
    TIFFSetField(tiff, TIFFTAG_IMAGELENGTH, image->height);
    TIFFSetField(tiff, TIFFTAG_BITSPERSAMPLE, image->bits == 1 ? 1 : 8);
    TIFFSetField(tiff, TIFFTAG_SAMPLESPERPIXEL, channels(image));
    TIFFSetField(tiff, TIFFTAG_PHOTOMETRIC, image->bits == 24 ? PHOTOMETRIC_RGB : PHOTOMETRIC_MINISBLACK);
    TIFFSetField(tiff, TIFFTAG_PLANARCONFIG, PLANARCONFIG_CONTIG);
    TIFFSetField(tiff, TIFFTAG_COMPRESSION, compression);
    if (fileType == 28)
        TIFFSetField(tiff, TIFFTAG_GROUP3OPTIONS, GROUP3OPT_2DENCODING);
    TIFFSetField(tiff, TIFFTAG_ROWSPERSTRIP, image->height);
    size = (image->width * image->bits + 7) / 8;
    row = malloc(size + 1);
    for (int y = 0; y < image->height && result == OK; y++)
    {
        packRow(image, y, row, size, 0);
        if (TIFFWriteScanline(tiff, row, y, 0) < 0)
            result = TIFFERROR;
    }
    free(row);
    TIFFClose(tiff);
    return result;
}
