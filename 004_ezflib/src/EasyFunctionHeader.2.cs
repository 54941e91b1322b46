/*
 * Declares two plain value structs: a major/minor version pair and a header holding a signature,
 * buffer length, checksum, revision and device descriptor count.
 */
using System.Runtime.CompilerServices;

namespace ezflib
{
    public struct EASY_FUNCTION_VERSION
    {
        public int majorVersion;
        public int minorVersion;
    };

    public struct EASY_FUNCTION_HEADER
    {
        public string signature;
        public int bufferLength;
        public int checksum;
        public int revision;
        public uint deviceDescriptorCount;
    };
}
