// A stand-in for the Windows Runtime (Windows.Foundation, Windows.Storage.Streams and the IBuffer
// extensions), for machines without it: only the members that BLEClass calls.
using System;
using System.Collections.Generic;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    /// <summary>
    /// The bytes of a buffer, as DataWriter hands them out.
    /// </summary>
    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public uint Length => (uint)Bytes.Length;
    }

    public sealed class DataWriter
    {
        private readonly List<byte> bytes = new List<byte>();

        public void WriteBytes(byte[] value)
        {
            bytes.AddRange(value);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(bytes.ToArray());
            bytes.Clear();
            return buffer;
        }
    }

    public sealed class DataReader : IDisposable
    {
        private readonly ByteBuffer buffer;
        private int position;

        private DataReader(ByteBuffer buffer)
        {
            this.buffer = buffer;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            // Only a buffer made by this stub's DataWriter can be read; any other IBuffer throws
            // InvalidCastException here, unlike the Windows Runtime, which reads any IBuffer.
            return new DataReader((ByteBuffer)buffer);
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(buffer.Bytes, position, value, 0, value.Length);
            position += value.Length;
        }

        public void Dispose()
        {
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source, uint sourceIndex, int count)
        {
            var bytes = new byte[count];
            Array.Copy(((ByteBuffer)source).Bytes, sourceIndex, bytes, 0, count);
            return bytes;
        }
    }
}
