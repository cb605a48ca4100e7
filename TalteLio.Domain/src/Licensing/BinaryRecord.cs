/*
 * Holds two byte payloads plus an enabled flag, and converts between that record and a flat byte
 * array. Parse walks the array with a shared offset, calling ReadBlock twice, so the payloads must
 * appear one after the other in that order. Each block is a 16-bit length prefix followed by that
 * many bytes, and WriteBlock produces the same layout. Any exception is logged with the method's
 * arguments and local values, then rethrown with `throw;`, which keeps the original stack trace.
 */
namespace Licensing
{
    using TalteLio.Domain.Model;
    using System;
    using System.Collections.Generic;
    using System.Text;
    
    internal class BinaryRecord : IGuardedValue
    {
        internal readonly ByteSegment PrimaryValue;
        internal readonly ByteSegment SecondaryValue;
        /// <summary>
        /// The enabled flag goes to the base constructor, and the two segments are stored exactly
        /// as given.
        /// </summary>
        internal BinaryRecord(bool enabled, ByteSegment PrimaryValue, ByteSegment SecondaryValue) : 
                base(enabled)
        {
            this.PrimaryValue = PrimaryValue;
            this.SecondaryValue = SecondaryValue;
        }
        internal ByteSegment Primary
        {
            get
            {
                try
                {
                    return PrimaryValue;
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }
        internal ByteSegment Secondary
        {
            get
            {
                try
                {
                    return SecondaryValue;
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }
        /// <summary>
        /// Writes a block as an Int16 length prefix from BitConverter, in the machine's byte order,
        /// followed by the bytes. It returns the offset just past the payload so that calls can be
        /// chained. Because of the Int16 cast, the prefix can only express lengths up to 32767.
        /// </summary>
        internal static System.Int32 WriteBlock(System.Byte[] source, System.Byte[] target, System.Int32 offset)
        {
            System.Byte[] lengthBytes = default;
            try
            {
                lengthBytes = System.BitConverter.GetBytes((System.Int16)source.Length);
                lengthBytes.CopyTo(target, offset);
                offset += NumericConstants.ReadInt32(14000);
                source.CopyTo(target, offset);
                offset += source.Length;
                return offset;
            }
            catch (System.Exception ex)
            {
                ErrorReporter.LogMethodFailure(ex, source, target, offset, lengthBytes);
                throw;
            }
        }
        /// <summary>
        /// Reads a block laid out as WriteBlock writes it. The offset is passed by ref and left
        /// pointing after the payload, so successive calls walk through consecutive blocks.
        /// </summary>
        internal static System.Byte[] ReadBlock(System.Byte[] source, ref System.Int32 offset)
        {
            System.Int32 length = default;
            System.Byte[] block = default;
            try
            {
                length = System.BitConverter.ToInt16(source, offset);
                offset = offset + NumericConstants.ReadInt32(14004);
                // A negative stored length makes this allocation throw, and the exception is
                // logged and rethrown.
                block = new System.Byte[length];
                System.Array.Copy(source, offset, block, NumericConstants.ReadInt32(14008), length);
                offset = offset + length;
                return block;
            }
            catch (System.Exception ex)
            {
                ErrorReporter.LogMethodFailure(ex, source, offset, length, block);
                throw;
            }
        }
        internal static BinaryRecord Parse(System.Byte[] data)
        {
            System.Int32 offset = default;
            System.Byte[] primary = default;
            System.Byte[] secondary = default;
            try
            {
                offset = NumericConstants.ReadInt32(14012);
                // The secondary block is read from where the primary block ended, through the
                // shared offset, so swapping these two calls would swap the payloads.
                primary = ReadBlock(data, ref offset);
                secondary = ReadBlock(data, ref offset);
                return new BinaryRecord(NumericConstants.ReadInt32(14016) != 0, new ByteSegment(NumericConstants.ReadInt32(14020), primary), new ByteSegment(NumericConstants.ReadInt32(14024), secondary));
            }
            catch (System.Exception ex)
            {
                ErrorReporter.LogMethodFailure(ex, data, offset, primary, secondary);
                throw;
            }
        }
    }
}
