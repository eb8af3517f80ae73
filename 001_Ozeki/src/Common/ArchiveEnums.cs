/*
 * Declares the internal enums shared by the archive and compression code. The Flags enums use
 * single-bit values so members can be combined with |, while the plain enums each name one choice
 * with a fixed number, so a stored number casts straight onto a member.
 */
using System;

namespace Ozeki.Common
{
    [Flags]
    internal enum ArchiveFlags
    {
        VOLUME = 1,
        COMMENT = 2,
        LOCK = 4,
        SOLID = 8,
        NEWNUMBERING = 16,
        AV = 32,
        PROTECT = 64,
        PASSWORD = 128,
        FIRSTVOLUME = 256,
        ENCRYPTVER = 512,
    }

    internal enum BlockTypes
    {
        BLOCK_LZ = 0,
        BLOCK_PPM = 1,
    }

    internal enum CodeType
    {
        CODE_HUFFMAN = 0,
        CODE_LZ = 1,
        CODE_LZ2 = 2,
        CODE_REPEATLZ = 3,
        CODE_CACHELZ = 4,
        CODE_STARTFILE = 5,
        CODE_ENDFILE = 6,
        CODE_VM = 7,
        CODE_VMDATA = 8,
    }

    internal enum CompressionMethod
    {
        None = 0,
        /// <summary>
        /// The values are not consecutive, so any number read from data other than 0, 8, 9, 12 or
        /// 14 casts to an unnamed value rather than failing.
        /// </summary>
        Deflate = 8,
        Deflate64 = 9,
        BZip2 = 12,
        LZMA = 14,
    }

    internal enum CompressionMode
    {
        Compress = 0,
        Decompress = 1,
    }

    internal enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }

    [Flags]
    internal enum EndArchiveFlags
    {
        EARC_NEXT_VOLUME = 1,
        EARC_DATACRC = 2,
        EARC_REVSPACE = 4,
        EARC_VOLNUMBER = 8,
    }

    [Flags]
    internal enum ExtractOptions
    {
        None = 0,
        Overwrite = 1,
        ExtractFullPath = 2,
    }

    [Flags]
    internal enum FileFlags
    {
        SPLIT_BEFORE = 1,
        SPLIT_AFTER = 2,
        PASSWORD = 4,
        COMMENT = 8,
        SOLID = 16,
        /// <summary>
        /// WINDOWMASK covers bits 32, 64 and 128, and the WINDOW values and DIRECTORY form a
        /// three-bit field inside it rather than separate flags, so read them as (flags &amp;
        /// WINDOWMASK) == value. For example, WINDOW4096 (192) contains the 64 bit, so
        /// HasFlag(WINDOW256) would wrongly match it, and WINDOW64 is 0, so HasFlag(WINDOW64) is
        /// always true.
        /// </summary>
        WINDOWMASK = 224,
        WINDOW64 = 0,
        WINDOW128 = 32,
        WINDOW256 = 64,
        WINDOW512 = 96,
        WINDOW1024 = 128,
        WINDOW2048 = 160,
        WINDOW4096 = 192,
        DIRECTORY = 224,
        LARGE = 256,
        UNICODE = 512,
        SALT = 1024,
        VERSION = 2048,
        EXTTIME = 4096,
        EXTFLAGS = 8192,
    }

    internal enum FilterType
    {
        FILTER_NONE = 0,
        FILTER_PPM = 1,
        FILTER_E8 = 2,
        FILTER_E8E9 = 3,
        FILTER_UPCASETOLOW = 4,
        FILTER_AUDIO = 5,
        FILTER_RGB = 6,
        FILTER_DELTA = 7,
        FILTER_ITANIUM = 8,
        FILTER_E8E9V2 = 9,
    }
}
