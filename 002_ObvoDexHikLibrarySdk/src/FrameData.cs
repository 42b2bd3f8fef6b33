/*
 * Holds one block of stream data copied out of a native callback, with its handle, type, size and
 * running frame number.
 */
namespace ObvoDex.HikLibrary.Sdk
{
    public struct FrameData
    {
        public string DeviceHashCode { get; set; }

        public int Handle { get; set; }

        public int DataType { get; set; }

        public int DataSize { get; set; }

        public int FrameNum { get; set; }

        public byte[] DataBuffer { get; set; }
    }

}
