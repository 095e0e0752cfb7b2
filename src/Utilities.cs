using System;
using Windows.Storage.Streams;


namespace BLEClass
{
    public static class Utilities
    {
        public static UInt16 ConvertUuidToShortId(Guid uuid)
        {
            // Get the short Uuid
            var bytes = uuid.ToByteArray();
            // Bytes 0 and 1 are the low 16 bits of the first group in little-endian order. For
            // 00001234-…, bytes[0]=0x34 and bytes[1]=0x12 give 0x1234.
            return (UInt16)(bytes[0] | (bytes[1] << 8));
        }
        public static byte[] ReadBufferToBytes(IBuffer buffer)
        {
            // Create a buffer that matches the size of the incoming data.
            var data = new byte[buffer.Length];
            using (var reader = Windows.Storage.Streams.DataReader.FromBuffer(buffer))
            {
                reader.ReadBytes(data);
            }
            return data; 
        }
    }
}
