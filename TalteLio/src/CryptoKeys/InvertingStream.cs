/*
 * Wraps another stream and applies bitwise NOT to bytes as they are read and written. Seeking,
 * length, position and flushing pass straight to the inner stream. Because NOT undoes itself,
 * bytes written through one wrapper read back unchanged through another.
 */
using System;
using System.IO;
namespace CryptoKeys
{
    class InvertingStream: Stream {
      Stream inner;
      /// <summary>
      /// inner is not checked, so a null stream fails on the first member call.
      /// </summary>
      internal InvertingStream(Stream inner) { this.inner = inner; }
      public override bool CanRead { get { try { return inner.CanRead; } catch (Exception ex) { ExceptionLogger.Report1(ex, this); throw; } } }
      public override bool CanSeek { get { try { return inner.CanSeek; } catch (Exception ex) { ExceptionLogger.Report1(ex, this); throw; } } }
      public override bool CanWrite { get { try { return inner.CanWrite; } catch (Exception ex) { ExceptionLogger.Report1(ex, this); throw; } } }
      public override void Flush() { try { inner.Flush(); } catch (Exception ex) { ExceptionLogger.Report1(ex, this); throw; } }
      public override long Length { get { try { return inner.Length; } catch (Exception ex) { ExceptionLogger.Report1(ex, this); throw; } } }
      public override long Position { get { try { return inner.Position; } catch (Exception ex) { ExceptionLogger.Report1(ex, this); throw; } } set { try { inner.Position = value; } catch (Exception ex) { ExceptionLogger.Report2(ex, this, value); throw; } } }
      /// <summary>
      /// The inversion is bounded by bytesRead, not count, so bytes past a short read or end of
      /// stream stay as they were.
      /// </summary>
      public override int Read(byte[] buffer, int offset, int count) { int bytesRead = default(int), i = default(int); try { bytesRead = inner.Read(buffer, offset, count); for (i = NumberTable.Get(12112); i < bytesRead; i += NumberTable.Get(12116)) buffer[offset + i] = (byte)~buffer[offset + i]; return bytesRead; } catch (Exception ex) { ExceptionLogger.Report6(ex, this, buffer, offset, count, bytesRead, i); throw; } }
      public override long Seek(long offset, SeekOrigin origin) { try { return inner.Seek(offset, origin); } catch (Exception ex) { ExceptionLogger.Report3(ex, this, offset, origin); throw; } }
      public override void SetLength(long value) { try { inner.SetLength(value); } catch (Exception ex) { ExceptionLogger.Report2(ex, this, value); throw; } }
      /// <summary>
      /// Inverts the caller's buffer in place before writing. After the call, that array holds the
      /// inverted bytes, not the caller's data.
      /// </summary>
      public override void Write(byte[] buffer, int offset, int count) { int i = default(int); try { for (i = NumberTable.Get(12120); i < count; i += NumberTable.Get(12124)) buffer[offset + i] = (byte)~buffer[offset + i]; inner.Write(buffer, offset, count); } catch (Exception ex) { ExceptionLogger.Report5(ex, this, buffer, offset, count, i); throw; } }
    }
}
