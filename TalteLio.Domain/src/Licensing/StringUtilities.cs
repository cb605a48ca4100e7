/*
 * Static helpers for the licensing code: they split and escape strings, turn bytes into text and
 * back through a shared alphabet, percent-encode name and value pairs, build hashed ids, load an
 * embedded bitmap, open a file through the shell, and copy, trim, compare and invert byte arrays.
 * Numbers and strings are read at run time through NumericConstants.ReadInt32 and
 * StringTable.ReadString by key, so each method's behaviour depends on those tables as well as on
 * the code here. Nearly every method wraps its body in a try block whose catch passes the
 * exception and its locals to an ErrorReporter method and then rethrows. ToHashedId, JoinEscaped,
 * DecodeBase32 and SegmentsEqual also have an inner catch that swallows failures and returns a
 * fallback value. JoinEscaped calls UrlEncode, which runs through GetEncodedBytes, UrlEncodeBytes,
 * IsUnreservedChar and ToHexDigit; SplitByTokens calls FindDelimiters and then BuildSplitResult.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Licensing
{


    /// <summary>
    /// Every member is static; the public constructor is empty and creates no state.
    /// </summary>
    internal class StringUtilities
    {

        internal const string ExceptionPrefix = "##exception:";
        internal const char BacktickChar = '`';
        internal const char TildeChar = '~';
        internal const string BangString = "!";
        internal const string TildeBangString = "~!";

        /// <summary>
        /// StripIgnoredChars decides whether to keep or drop each character by looking up its
        /// position in this string.
        /// </summary>
        internal static readonly string IgnoredChars = StringTable.ReadString(9574);

        /// <summary>
        /// EncodeBase32 and DecodeBase32 both index into this string. It is not readonly, so
        /// assigning a new value changes both the encoder and the decoder.
        /// </summary>
        internal static string Base32Alphabet = StringTable.ReadString(9706);
        /// <summary>
        /// EncodeBangs and DecodeBangs swap this marker with TildeBangMarker.
        /// </summary>
        internal static string BangMarker = StringTable.ReadString(9771);
        internal static string TildeBangMarker = StringTable.ReadString(9774);


        public StringUtilities()
        {
        }


		/// <summary>
		/// The out values are set before any other work, so callers get defined results even when
		/// text is null or no separator is found.
		/// </summary>
		internal static void SplitOnce( string text, char separator, out string head, out string tail, LoadMode mode )
		{
			int index = default;

			head = null;
			tail = null;

			try
			{
				// The mode decides which output receives the whole text when no split happens:
				// EntireString puts it in head, and any other mode puts it in tail.
				if( mode == LoadMode.EntireString )
				{
					head = text;
					tail = null;
				}
				else
				{
					head = null;
					tail = text;
				}

				if( text == null )
				{
					return;
				}

				index = text.IndexOf( separator );

				// The split happens only when IndexOf returns a value at or above this threshold.
				// Otherwise the defaults chosen above by mode stay in place.
				if( index >= NumericConstants.ReadInt32(12036) )
				{
					// IndexOf finds the first occurrence of the separator, so any later separators
					// stay inside tail.
					head = text.Substring( NumericConstants.ReadInt32(12040), index );
					tail = text.Substring( index + NumericConstants.ReadInt32(12044) );
				}
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSplitFailure( ex, text, separator, head, tail, mode, index );
				throw;
			}
		}


		internal static Bitmap LoadEmbeddedBitmap( string resourceName )
		{
			Stream stream = default;
			Bitmap bitmap = default;

			try
			{
				// GetManifestResourceStream returns null when the assembly has no resource with
				// that name. The Bitmap constructor then fails, and the catch below logs and
				// rethrows.
				stream = 
					System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(
						resourceName
						);

				try
				{
					// A Bitmap needs its stream for as long as it lives, so a copy that does
					// not is returned and the stream can be closed.
					using( Bitmap loaded = new Bitmap( stream ) )
					{
						bitmap = new Bitmap( loaded );
					}
				}
				finally
				{
					// The stream is closed whether or not the copy succeeds. This is safe because
					// the returned bitmap no longer depends on the stream.
					if( stream != null )
					{
						stream.Dispose();
					}
				}

				return bitmap;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, resourceName, stream, bitmap );
				throw;
			}
		}

		internal static string NormalizePathSeparators( string path )
		{
			try
			{
				// Only the single character read from NumericConstants is replaced with the
				// platform separator. A null path throws here, and the catch logs and rethrows.
				return path.Replace( (char)NumericConstants.ReadInt32(12048), Path.DirectorySeparatorChar );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, path );
				throw;
			}
		}

		internal static string EscapeForRegex( string pattern )
		{
			StringBuilder builder = default;
			int			index = default;
			char		current = default;
			char		escaped = default;

			try
			{
				// The capacity adds a constant margin to the pattern length, to make room for the
				// fixed prefix, the suffix and any escapes.
				builder = new StringBuilder( pattern.Length +
					NumericConstants.ReadInt32(12052) );

				builder.Append( StringTable.ReadString(9465) );

				for( index = NumericConstants.ReadInt32(12056);
					index < pattern.Length;
					index += NumericConstants.ReadInt32(12080) )
				{
					current = pattern[ index ];
					escaped = current;

					// Two characters map to fixed fragments from the string table. A third acts as
					// an escape: the character after it is escaped literally, and a trailing
					// escape with nothing after it is dropped.
					if( escaped == NumericConstants.ReadInt32(12060) )
					{
						builder.Append( StringTable.ReadString(9468) );
					}
					else if( escaped == NumericConstants.ReadInt32(12064) )
					{
						builder.Append( StringTable.ReadString(9473) );
					}
					else if( escaped == NumericConstants.ReadInt32(12068) )
					{
						if( index < pattern.Length - NumericConstants.ReadInt32(12072) )
						{
							// The index moves forward here to consume the escaped character, and
							// the loop step then moves it again. This is why the escape and its
							// target produce only one output fragment.
							escaped = pattern[ index = index + NumericConstants.ReadInt32(12076) ];

							builder.Append( Regex.Escape( escaped.ToString() ) );
						}
					}
					else
					{
						// Every other character goes through Regex.Escape, so it matches only
						// itself in the built pattern.
						builder.Append( Regex.Escape( escaped.ToString() ) );
					}
				}

				builder.Append( StringTable.ReadString(9476) );

				return builder.ToString();
			}
			catch( Exception ex )
			{
				ErrorReporter.LogFormatFailure( ex, pattern, builder, index, current, escaped );
				throw;
			}
		}

		internal static bool IsNullOrEmpty( string text )
		{
			try
			{
				// The null branch below inspects nothing and returns a fixed result built from a
				// constant.
				if( text != null )
				{
					return text.Length == NumericConstants.ReadInt32(12084);
				}

				return NumericConstants.ReadInt32(12088) != 0;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, text );
				throw;
			}
		}

		internal static byte[] CloneBytes( byte[] source )
		{
			byte[] copy = default;

			try
			{
				if( source == null )
				{
					return null;
				}

				// The copy is a new array of the same length. Later writes to either array do not
				// affect the other.
				copy = new byte[ source.Length ];

				source.CopyTo( copy, NumericConstants.ReadInt32(12092) );

				return copy;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSetFailure( ex, source, copy );
				throw;
			}
		}

		internal static bool HasNonZeroByte( byte[] bytes )
		{
			byte		current = default;
			bool		result = default;
			byte[]		array = default;
			int			index = default;

			try
			{
				// A null array gets its own constant result. An empty array or an all-zero array
				// skips the loop and reaches the final return.
				if( bytes == null )
				{
					return NumericConstants.ReadInt32(12096) != 0;
				}

				array = bytes;
				index = NumericConstants.ReadInt32(12100);

				for( ; index < array.Length; index += NumericConstants.ReadInt32(12108) )
				{
					current = array[ index ];

					// The scan stops at the first non-zero byte, so the bytes after it are never
					// read.
					if( current != 0 )
					{
						result = NumericConstants.ReadInt32(12104) != 0;
						return result;
					}
				}

				return NumericConstants.ReadInt32(12112) != 0;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogFormatFailure( ex, bytes, current, result, array, index );
				throw;
			}
		}

		internal static byte[] TrimTrailingZeros( byte[] source )
		{
			int		index = default;
			byte[]	trimmed = default;

			try
			{
				if( source == null )
				{
					return null;
				}

				// The scan walks backwards from near the end. It stops at the last non-zero byte
				// or runs down to the lower bound.
				index = source.Length - NumericConstants.ReadInt32(12116);

				for(
					; 
					index >= NumericConstants.ReadInt32(12124); 
					index -= NumericConstants.ReadInt32(12120)
					)
				{
					if( source[ index ] != 0 )
					{
						break;
					}
				}

				// When the index ends at this sentinel, no non-zero byte was found, and null is
				// returned instead of an array.
				if( index == NumericConstants.ReadInt32(12128) )
				{
					return null;
				}

				// The new length keeps every byte up to and including the position where the
				// backward scan stopped. The copy loop then takes those bytes from the front of
				// the source.
				trimmed = new byte[ index + NumericConstants.ReadInt32(12132) ];

				for( index = NumericConstants.ReadInt32(12136); index < trimmed.Length; index += NumericConstants.ReadInt32(12140) )
				{
					trimmed[ index ] = source[ index ];
				}

				return trimmed;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, source, index, trimmed );
				throw;
			}
		}

		internal static ProcessFlags BytesToFlags( byte[] bytes )
		{
			uint	flags = default;
			int		index = default;

			try
			{
				flags = (uint)NumericConstants.ReadInt32(12144);

				// At most a constant number of leading bytes are read. A shorter array contributes
				// fewer bytes, and a null array throws on bytes.Length.
				for(
					index = NumericConstants.ReadInt32(12148);
					index < NumericConstants.ReadInt32(12164) && index < bytes.Length;
					index += NumericConstants.ReadInt32(12160)
					)
				{
					// Each byte is shifted left by a multiple of its own index, masked to a valid
					// shift width, and ORed in. Earlier bytes therefore fill the lower positions
					// of the uint.
					flags |= (uint)bytes[ index ] << ( NumericConstants.ReadInt32(12152) * index &
						NumericConstants.ReadInt32(12156) );
				}

				// The final mask clears any bits outside the range kept for ProcessFlags before
				// the cast.
				flags &= (uint)NumericConstants.ReadInt32(12168);

				return (ProcessFlags)flags;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, bytes, flags, index );
				throw;
			}
		}

		internal static void OpenFile( string path )
		{
			ProcessStartInfo startInfo = default;

			try
			{
				// The arguments are empty. The verb, the shell-execute flag and the window style
				// all come from the constant tables.
				startInfo = new ProcessStartInfo( path, string.Empty );

				startInfo.UseShellExecute = NumericConstants.ReadInt32(12172) != 0;
				startInfo.Verb = StringTable.ReadString(9479); 

				startInfo.WindowStyle = (ProcessWindowStyle)NumericConstants.ReadInt32(12176);
				Process.Start( startInfo );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSetFailure( ex, path, startInfo );
				throw;
			}
		}

		internal static bool IsNullOrEmpty( Array array )
		{
			try
			{
				if( array != null )
				{
					// This overload works with any array type. ToHashedId uses it to reject a null
					// or empty hash.
					return array.Length == NumericConstants.ReadInt32(12180);
				}

				return NumericConstants.ReadInt32(12184) != 0;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, array );
				throw;
			}
		}

		/// <summary>
		/// The registry key name for text: its hashed id.
		/// </summary>
		internal static string GuidToRegString( string text )
		{
			return ToHashedId( text );
		}

		internal static string ToHashedId( string text )
		{
			try
			{
				// The reverse flag is fixed by a constant. Callers that need the other byte order
				// must call the two-argument overload.
				return ToHashedId( text, NumericConstants.ReadInt32(12188) != 0 );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, text );
				throw;
			}
		}

		internal static string ToHashedId( string text, bool reverse )
		{
			byte[] hash = default;
			Guid guid = default;
			string formatted = default, result = default;
			int checkDigit = default;

			try
			{
				try
				{
					if( text == null )
					{
						result = string.Empty;
						return result;
					}

					// Hasher.ComputeHash receives the text together with a numeric argument from
					// the constant table.
					hash = Hasher.ComputeHash( text, (uint)NumericConstants.ReadInt32(12192) );

					// A null or empty hash gives null, which is different from the empty string
					// returned for null text.
					if( IsNullOrEmpty( hash ) )
					{
						result = null;
						return result;
					}

					if( reverse )
					{
						Array.Reverse( hash );
					}

					// The Guid byte-array constructor accepts exactly 16 bytes. Any other hash
					// length throws, and the inner catch turns that into string.Empty.
					guid = new Guid( hash );

					formatted = guid.ToString( StringTable.ReadString(9488) );

					// The check digit is read from the hash after the optional reverse, so the
					// reverse flag changes the digit as well as the Guid.
					checkDigit = hash[ NumericConstants.ReadInt32(12196) ] % NumericConstants.ReadInt32(12200);

					// String.Replace inserts the digit in front of every occurrence of the table
					// string, not just the first.
					formatted =
					formatted.Replace(
						StringTable.ReadString(9491), 
							string.Concat( 
							checkDigit.ToString(), 
							StringTable.ReadString(9491)
							)
						);

					result = formatted;
					return result;
				}
				catch
				{
				}

				return string.Empty;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogConvertFailure( 
					ex, text, reverse, hash, guid, formatted, result, checkDigit );
				throw;
			}
		}

		internal static string JoinEscaped( string[] names, string[] values )
		{
			string				result = default;
			System.Text.StringBuilder	builder = default;
			int					index = default;

			try
			{
				result = string.Empty;
				builder = new System.Text.StringBuilder();

				try
				{
					for( index = NumericConstants.ReadInt32(12204);
						 index < names.Length;
						 index += NumericConstants.ReadInt32(12212) )
					{
						// Entries with a null or empty name are skipped together with their
						// values.
						if( !IsNullOrEmpty( names[ index ] ) )
						{

							// A separator is written only once the builder already holds text past
							// the threshold, so the first pair gets no leading separator.
							if( builder.Length > NumericConstants.ReadInt32(12208) )
							{
								builder.Append( StringTable.ReadString(9494) );
							}

							builder.Append( names[ index ] );
							builder.Append( StringTable.ReadString(9497) );
							// Values are matched to names by index, so values must have at least
							// as many entries as names. A null value encodes to null, and Append
							// then adds nothing.
							builder.Append( UrlEncode( values[ index ] ) );
						}
					}

					result = builder.ToString();

				}
				catch
				{
					result = string.Empty;
				}

				return result;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogFormatFailure( ex, names, values, result, builder, index );
				throw;
			}
		}

		internal static string AppendPathSegment( string basePath, string segment )
		{
			string path = default;

			try
			{
				path = basePath;

				// A separator string is added only when basePath does not already end with one.
				// The segment is not checked, so a leading separator in it is kept.
				if( path.EndsWith( StringTable.ReadString(711) ) )
				{
					path += segment;
				}
				else
				{
					path = path + StringTable.ReadString(711) + segment;
				}

				return path;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure(
					ex, basePath, segment, path );
				throw;
			}
		}

		internal static string StripIgnoredChars( string text )
		{
			StringBuilder builder = default;
			char		current = default;
			string		source = default;
			int			index = default;

			try
			{
				if( text == null || text.Length == 0 )
				{
					return text;
				}


				builder = new System.Text.StringBuilder( text.Length );

				source = text;
				index = NumericConstants.ReadInt32(12216);

				while( index < source.Length )
				{
					current = source[ index ];

					// Each character is kept or dropped by comparing its IndexOf result in
					// IgnoredChars against a constant.
					if( IgnoredChars.IndexOf( current ) != NumericConstants.ReadInt32(12220) )
					{
						builder.Append( current );
					}

					index += NumericConstants.ReadInt32(12224);
				}

				return builder.ToString();
			}
			catch( Exception ex )
			{
				ErrorReporter.LogFormatFailure( ex, text, builder, current, source, index );
				throw;
			}
		}

		internal static byte[] DecodeBase32( string text )
		{
			UInt32	buffer = default;
			int		bitCount = default;
			byte[]	output = default;
			int		outputIndex = default;
			char	current = default;
			int		value = default;
			byte[]	result = default;
			string	source = default;
			int		index = default;

			try
			{
				// Null or empty input returns null without reaching the inner try.
				if( text == null || text.Length == 0 )
				{
					return null;
				}

				try
				{

					// A table string is removed before decoding begins. Because text is
					// reassigned, the outer catch logs the cleaned text.
					text = text.Replace( StringTable.ReadString(4979), string.Empty );

					buffer = (uint)NumericConstants.ReadInt32(12228);

					bitCount = NumericConstants.ReadInt32(12232);

					// The output size is text.Length scaled by a ratio of two constants. If fewer
					// bytes are written, the trailing entries stay zero.
					output = new byte[
						text.Length * 
						NumericConstants.ReadInt32(12236) / 
						NumericConstants.ReadInt32(12240)
						];

					outputIndex = NumericConstants.ReadInt32(12244);

					source = text;
					index = NumericConstants.ReadInt32(12248);

					while( index < source.Length )
					{
						current = source[ index ];
						value = Base32Alphabet.IndexOf( current );

						// A character missing from Base32Alphabet throws ArgumentException. The
						// inner catch below swallows it, and the method returns null.
						if( value == NumericConstants.ReadInt32(12252) )
						{
							throw new ArgumentException( StringTable.ReadString(9500) );
						}

						// Each character's alphabet index is ORed in above the bits already held,
						// so the buffer fills from its low end. This mirrors the low-bits-first
						// order used by EncodeBase32.
						buffer |= (uint)( value << ( bitCount & NumericConstants.ReadInt32(12256) ) );

						bitCount += NumericConstants.ReadInt32(12260);

						// Once enough bits have built up, the low byte is written out and shifted
						// away. Leftover bits after the last character never reach the threshold
						// and are dropped.
						if( bitCount >= NumericConstants.ReadInt32(12264) )
						{
							bitCount -= NumericConstants.ReadInt32(12268);

							output[ outputIndex ] = (byte)( (int)buffer & NumericConstants.ReadInt32(12276) );
							outputIndex += NumericConstants.ReadInt32(12272);

							buffer = buffer >> NumericConstants.ReadInt32(12280);
						}

						index += NumericConstants.ReadInt32(12284);
					}

					result = output;
				}
				catch
				{
					return null;
				}

				return result;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogParseFailure( 
					ex, text, buffer, bitCount, output, outputIndex, current, value, result, source, index );
				throw;
			}
		}

		internal static void InvertBytes( byte[] data )
		{
			int index = default;

			try
			{
				for( index = NumericConstants.ReadInt32(12288);
					index < data.Length;
					index += NumericConstants.ReadInt32(12292) )
				{
					// The bitwise complement flips every bit in place, so running the method twice
					// restores the original bytes.
					data[ index ] = (byte)~data[ index ];
				}
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSetFailure( ex, data, index );
				throw;
			}
		}


		[ComVisible( false )]
		internal static string[] SplitByTokens( string text, string[] tokens )
		{
			int[]		positions = default, lengths = default;
			int			count = default;
			string[]	result = default;

			try
			{

				// With no tokens, text.Split(null) splits on white-space characters.
				if( tokens == null || tokens.Length == 0 )
				{
					return text.Split( null );
				}

				// Both arrays are sized by text.Length. Each match starts at a different position,
				// so there can never be more matches than characters.
				positions = new int[ text.Length ];
				lengths = new int[ text.Length ];

				count = FindDelimiters( text, tokens, ref positions, ref lengths );

				// With no matches, the result is an array built from constants that holds the
				// whole text unchanged.
				if( count == 0 )
				{
					result = new string[ NumericConstants.ReadInt32(12296) ];

					result[ NumericConstants.ReadInt32(12300) ] = text;
					return result;
				}

				return BuildSplitResult( text, positions, lengths, count, NumericConstants.ReadInt32(12304) );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSplitFailure( ex, text, tokens, positions, lengths, count, result );
				throw;
			}
		}

		internal static int FindDelimiters( string text, string[] tokens, ref int[] positions, ref int[] lengths )
		{
			int		count = default, capacity = default, position = default, tokenIndex = default;
			string	token = default;
			int		tokenLength = default;

			try
			{
				count = NumericConstants.ReadInt32(12308);
				capacity = positions.Length;

				// The scan also stops once the positions array is full, so matches beyond its
				// capacity are ignored.
				for(
					position = NumericConstants.ReadInt32(12312);
					position < text.Length && count < capacity;
					position += NumericConstants.ReadInt32(12344)
					)
				{
					// Tokens are tried in array order, and the first one that matches wins. An
					// earlier token therefore takes priority over a later one that starts at the
					// same position.
					for( tokenIndex = NumericConstants.ReadInt32(12316); tokenIndex < tokens.Length; tokenIndex += NumericConstants.ReadInt32(12340) )
					{
						token = tokens[ tokenIndex ];

						if( IsNullOrEmpty( token ) )
						{
							continue;
						}

						tokenLength = token.Length;

						// Comparing the first character is a cheap check before the full ordinal
						// comparison.
						if( text[ position ] != token[ NumericConstants.ReadInt32(12320) ] )
						{
							continue;
						}

						// This check rejects a token that would run past the end of the text, so
						// CompareOrdinal never reads out of range.
						if( tokenLength > text.Length - position )
						{
							continue;
						}

						// The full comparison is skipped only when the token length equals this
						// constant, where the first-character check is already enough.
						if( tokenLength != NumericConstants.ReadInt32(12324) && 
						    string.CompareOrdinal( text, position, token, NumericConstants.ReadInt32(12328), tokenLength ) != 0 )
						{
							continue;
						}

						positions[ count ] = position;
						lengths[ count ] = tokenLength;

						count += NumericConstants.ReadInt32(12332);
						// The position jumps to the end of the match, less the loop step. This
						// stops overlapping matches from being recorded inside a delimiter.
						position += tokenLength - NumericConstants.ReadInt32(12336);

						break;
					}
				}

				return count;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogParseFailure( 
					ex, text, tokens, positions, lengths, count, capacity, position, tokenIndex, token, tokenLength );
				throw;
			}
		}

		internal static string[] BuildSplitResult(
			string text, int[] positions, int[] lengths, int delimiterCount, int limit )        
		{
			int			start = default, next = default, count = default;
			string[]	result = default;
			int			index = default;

			try
			{
				start = NumericConstants.ReadInt32(12348);
				next = NumericConstants.ReadInt32(12352);
				// The limit is first adjusted by a constant, and count is then capped at the
				// adjusted limit. Delimiters past the cap are ignored and stay inside the last
				// piece.
				limit -= NumericConstants.ReadInt32(12356);

				count = delimiterCount >= limit ? limit : delimiterCount;

				// The array has room for the pieces before each used delimiter plus the constant
				// extra slots for what follows.
				result = new string[ count + NumericConstants.ReadInt32(12360) ];

				for( index = NumericConstants.ReadInt32(12364);
					index < count && start < text.Length;
					index += NumericConstants.ReadInt32(12376) )
				{
					// Each piece runs from the end of the previous delimiter up to this
					// delimiter's position. The start then moves past the delimiter, using a fixed
					// width when lengths is null.
					result[ next ] = text.Substring( start, positions[ index ] - start );
					next += NumericConstants.ReadInt32(12368);

					start = positions[ index ] + ( lengths == null ?
						     NumericConstants.ReadInt32(12372) : lengths[ index ] );
				}

				// Text left over after the last used delimiter fills the next slot, as long as
				// count meets the threshold.
				if( start < text.Length && count >= NumericConstants.ReadInt32(12380) )
				{
					result[ next ] = text.Substring( start );

					return result;
				}

				// When every delimiter produced a piece and no text remains, the final slot is set
				// to an empty string. If the loop stopped early, the slots it never reached stay
				// null.
				if( next == count )
				{
					result[ next ] = string.Empty;
				}

				return result;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogParseFailure( 
					ex, text, positions, lengths, delimiterCount, limit, start, next, count, result, index );
				throw;
			}
		}

		internal static string EncodeBase32( byte[] bytes )
		{
			string	result = default;
			UInt32	current = default, carry = default, alphabetIndex = default;
			int		bitOffset = default, byteIndex = default;

			try
			{
				// Null or empty input gives an empty string, not null.
				if( bytes == null || bytes.Length == 0 )
				{
					return string.Empty;
				}

				result = string.Empty;

				current = (uint)NumericConstants.ReadInt32(12384);
				carry = (uint)NumericConstants.ReadInt32(12388);
				alphabetIndex = (uint)NumericConstants.ReadInt32(12392);

				bitOffset = NumericConstants.ReadInt32(12396);
				byteIndex = NumericConstants.ReadInt32(12400);

				while( byteIndex < bytes.Length )
				{
					current = bytes[ byteIndex ];
					// The current byte is shifted right by the bit offset and masked down to the
					// width of one alphabet index.
					current = current >> ( bitOffset & NumericConstants.ReadInt32(12404) );
					current &= (uint)NumericConstants.ReadInt32(12408);

					carry = (uint)NumericConstants.ReadInt32(12412);

					// When the bits still needed extend past the current byte, the low bits of the
					// next byte are masked to the missing width and shifted into place above the
					// current bits. The last byte uses a constant instead of a next byte.
					if( bitOffset - NumericConstants.ReadInt32(12416) > NumericConstants.ReadInt32(12420) )
					{
						carry =
							(uint)( byteIndex == bytes.Length - NumericConstants.ReadInt32(12424) ?
								    NumericConstants.ReadInt32(12432) : bytes[ byteIndex + NumericConstants.ReadInt32(12428) ] );

						carry &= 
							(uint)( (NumericConstants.ReadInt32(12436) << 
								(bitOffset - NumericConstants.ReadInt32(12440) & NumericConstants.ReadInt32(12444))) - 
								NumericConstants.ReadInt32(12448) );

						carry = carry << ( NumericConstants.ReadInt32(12452) - bitOffset & NumericConstants.ReadInt32(12456) );
					}

					// The two parts occupy bit ranges that do not overlap, so adding them gives
					// the same result as ORing them. The sum is the index into Base32Alphabet.
					alphabetIndex = current + carry;

					result += Base32Alphabet[ (int)alphabetIndex ];

					bitOffset += NumericConstants.ReadInt32(12460);

					// Once the offset passes the byte boundary, the method moves to the next byte
					// and reduces the offset. The partial bits already read through carry are
					// therefore not counted again.
					if( bitOffset >= NumericConstants.ReadInt32(12464) )
					{
						byteIndex += NumericConstants.ReadInt32(12468);
						bitOffset -= NumericConstants.ReadInt32(12472);
					}
				}

				return result;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogConvertFailure(
					ex, bytes, result, current, carry, alphabetIndex, bitOffset, byteIndex );
				throw;
			}
		}

		internal static string UrlEncode( string text )
		{
			try
			{

				// Null passes through as null. Any other text is encoded as UTF-8 before escaping.
				return text == null ? null : UrlEncode( text, Encoding.UTF8 );

			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, text );
				throw;
			}
		}

		internal static string UrlEncode( string text, System.Text.Encoding encoding )
		{
			byte[] bytes = default;

			try
			{
				if( text == null )
				{
					return null;
				}

				bytes = GetEncodedBytes( text, encoding );

				// The escaped bytes are turned back into a string one byte per character through
				// the ASCII encoding.
				return Encoding.ASCII.GetString( bytes, NumericConstants.ReadInt32(12476), bytes.Length );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, text, encoding, bytes );
				throw;
			}
		}

		internal static byte[] GetEncodedBytes( string text, System.Text.Encoding encoding )
		{
			byte[] bytes = default;

			try
			{

				if( text == null )
				{
					return null;
				}

				// A null encoding throws here, and the catch logs and rethrows.
				bytes = encoding.GetBytes( text );

				// The whole byte range is escaped. Whether a new array is always built depends on
				// the constant passed as alwaysCreate.
				return UrlEncodeBytes( bytes, NumericConstants.ReadInt32(12480), bytes.Length, NumericConstants.ReadInt32(12484) != 0 );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, text, encoding, bytes );
				throw;
			}
		}

		private static byte[] UrlEncodeBytes(
			byte[] bytes, int offset, int count, bool alwaysCreate )
		{
			int  spaceCount = default, unsafeCount = default, scanIndex = default;
			char scanned = default;
			byte[] output = default;
			int  outputIndex = default, index = default;
			byte current = default;
			char currentChar = default;

			try
			{
				spaceCount = NumericConstants.ReadInt32(12488);
				unsafeCount = NumericConstants.ReadInt32(12492);

				// The first pass only counts bytes, so the output array can be sized exactly
				// before anything is written.
				for( scanIndex = NumericConstants.ReadInt32(12496); scanIndex < count; scanIndex += NumericConstants.ReadInt32(12512) )
				{
					// Each byte is cast straight to char, so bytes from multi-byte characters are
					// tested by their numeric value alone.
					scanned = (char)bytes[ offset + scanIndex ];

					if( scanned == NumericConstants.ReadInt32(12500) )
					{
						spaceCount += NumericConstants.ReadInt32(12504);
					}
					else if( !IsUnreservedChar( scanned ) )
					{
						unsafeCount += NumericConstants.ReadInt32(12508);
					}
				}

				// When nothing needs escaping and alwaysCreate is false, the input array itself is
				// returned rather than a copy.
				if( !alwaysCreate && spaceCount == 0 && unsafeCount == 0 )
				{
					return bytes;
				}

				// Bytes counted in spaceCount add no length, because each becomes one replacement
				// byte. Every byte counted in unsafeCount grows by a constant, to hold an escape
				// byte and two hex digits.
				output = new byte[ count + unsafeCount * NumericConstants.ReadInt32(12516) ];

				outputIndex = NumericConstants.ReadInt32(12520);

				for( index = NumericConstants.ReadInt32(12524); index < count; index += NumericConstants.ReadInt32(12572) )
				{
					current = bytes[ offset + index ];
					currentChar = (char)current;

					// The order of the tests differs from the counting pass. A byte that
					// IsUnreservedChar accepts is copied as is, even if it matches the character
					// tested next.
					if( IsUnreservedChar( currentChar ) )
					{
						output[ outputIndex ] = current;
						outputIndex += NumericConstants.ReadInt32(12528);
					}
					else if( currentChar == NumericConstants.ReadInt32(12532) )
					{
						output[ outputIndex ] = (byte)NumericConstants.ReadInt32(12540);
						outputIndex += NumericConstants.ReadInt32(12536);
					}
					else
					{
						output[ outputIndex ] = (byte)NumericConstants.ReadInt32(12548);
						outputIndex += NumericConstants.ReadInt32(12544);
						// The high four bits are written before the low four bits, each as a hex
						// digit produced by ToHexDigit.
						output[ outputIndex ] = (byte)ToHexDigit( current >> NumericConstants.ReadInt32(12556) &
                                                                          NumericConstants.ReadInt32(12560) );
						outputIndex += NumericConstants.ReadInt32(12552);
						output[ outputIndex ] = (byte)ToHexDigit(
							current & NumericConstants.ReadInt32(12568) );
						outputIndex += NumericConstants.ReadInt32(12564);
					}
				}

				return output;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogChangedDataFailure(
					ex,
					bytes,
					offset,
					count,
					alwaysCreate,
					spaceCount,
					unsafeCount,
					scanIndex,
					scanned,
					output,
					outputIndex,
					index,
					current,
					currentChar
					);
				throw;
			}
		}

		internal static char ToHexDigit( int value )
		{
			try
			{
				// Values at or below the threshold are offset from one base character. Larger
				// values are shifted onto a second base, which gives the two character ranges of
				// the digit set.
				if( value <= NumericConstants.ReadInt32(12632) )
				{
					return (char)( value + NumericConstants.ReadInt32(12636) );
				}

				return (char)( value - NumericConstants.ReadInt32(12640) + NumericConstants.ReadInt32(12644) );
			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, value );
				throw;
			}
		}


		internal static bool IsUnreservedChar( char c )
		{
			char current = default;

			try
			{
				// Characters that fall in any of three constant ranges are accepted straight away.
				if( c >= NumericConstants.ReadInt32(12648) && c <= NumericConstants.ReadInt32(12652) ||
					c >= NumericConstants.ReadInt32(12656) && c <= NumericConstants.ReadInt32(12660) ||
					c >= NumericConstants.ReadInt32(12664) && c <= NumericConstants.ReadInt32(12668) )
				{
					return NumericConstants.ReadInt32(12672) != 0;
				}

				current = c;

				if( current == NumericConstants.ReadInt32(12676) )
				{
					return NumericConstants.ReadInt32(12688) != 0;
				}

				// The switch works on the character's distance from a base character. Distances 0
				// to 3, 6 and 7 share one result, and 4 and 5 share the other. A character below
				// the base gives a negative distance that matches no case.
				switch( current - NumericConstants.ReadInt32(12680) )
				{
					case 0:
					case 1:
					case 2:
					case 3:
					case 6:
					case 7:
						return NumericConstants.ReadInt32(12688) != 0;
					case 4:
					case 5:
						return NumericConstants.ReadInt32(12692) != 0;
				}

				if( current == NumericConstants.ReadInt32(12684) )
				{
					return NumericConstants.ReadInt32(12688) != 0;
				}

				return NumericConstants.ReadInt32(12692) != 0;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSetFailure( ex, c, current );
				throw;
			}
		}


		internal static string BytesToDecimalText( byte[] bytes )
		{
			StringBuilder builder = default;
			int		index = default;

			try
			{
				if( bytes == null )
				{
					return string.Empty;
				}

				builder = new StringBuilder();

				for( index = NumericConstants.ReadInt32(12696);
					index < bytes.Length;
					index += NumericConstants.ReadInt32(12700) )
				{
					// Each byte is formatted with the same format string from the table and
					// appended with no separator between bytes.
					builder.Append( bytes[ index ].ToString( StringTable.ReadString(9569) ) );
				}

				return builder.ToString();
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, bytes, builder, index );
				throw;
			}
		}


		internal static byte[] ParseHexBytes( string hex )
		{
			byte[] bytes = default;
			int	index = default;

			try
			{
				// The byte count is the integer quotient of the text length by a constant, so a
				// trailing partial group of characters is ignored.
				bytes = new byte[ hex.Length / NumericConstants.ReadInt32(12704) ];

				for( index = NumericConstants.ReadInt32(12708);
					index < bytes.Length;
					index += NumericConstants.ReadInt32(12724) )
				{
					// Each byte is parsed from a fixed-width substring with NumberStyles taken
					// from a constant. An invalid digit throws FormatException, which is logged
					// and rethrown.
					bytes[ index ] =
						byte.Parse( hex.Substring( index * NumericConstants.ReadInt32(12712), NumericConstants.ReadInt32(12716) ),
							(System.Globalization.NumberStyles)NumericConstants.ReadInt32(12720) );
				}

				return bytes;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, hex, bytes, index );
				throw;
			}
		}


		internal static bool SegmentsEqual( byte[] first, int firstOffset, byte[] second, int secondOffset, int length )
		{
			int index = default;
			bool result = default;

			try
			{
				try
				{
					// With a length of zero or less, the loop never runs and the method reaches
					// the all-matched result.
					for( index = NumericConstants.ReadInt32(12728); index < length; index += NumericConstants.ReadInt32(12736) )
					{
						if( first[ firstOffset + index ] != second[ secondOffset + index ] )
						{
							result = NumericConstants.ReadInt32(12732) != 0;
							return result;
						}
					}

					result = NumericConstants.ReadInt32(12740) != 0;
					return result;
				}
				catch
				{
				}

				return NumericConstants.ReadInt32(12744) != 0;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogConvertFailure( 
					ex, first, firstOffset, second, secondOffset, length, index, result );
				throw;
			}
		}

		internal static byte[] ConcatBytes( byte[][] parts )
		{
			int total	   = default;
			byte[] part = default, output = default;
			int position    = default;
			byte[] chunk  = default;
			byte[][] arrays = default;
			int arrayIndex = default;

			try
			{
				total = NumericConstants.ReadInt32(12748);

				arrays = parts;

				// The first pass adds up all the lengths so the output can be allocated once. A
				// null part throws here, and the catch logs and rethrows.
				for( arrayIndex = NumericConstants.ReadInt32(12752);
					 arrayIndex < arrays.Length;
					 arrayIndex += NumericConstants.ReadInt32(12756) )
				{
					part = arrays[ arrayIndex ];

					total += part.Length;
				}

				output = new byte[ total ];

				position = NumericConstants.ReadInt32(12760);

				arrays = parts;

				for( arrayIndex = NumericConstants.ReadInt32(12764);
					arrayIndex < arrays.Length;
					arrayIndex += NumericConstants.ReadInt32(12768) )
				{
					chunk = arrays[ arrayIndex ];

					// The parts are copied in array order, each starting where the previous one
					// ended.
					chunk.CopyTo( output, position );
					position += chunk.Length;
				}


				return output;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogConcatFailure( ex, parts, total, part, output, position, chunk, arrays, arrayIndex );
				throw;
			}
		}


		internal static byte[] DownsampleBytes( byte[] bytes )
		{
			byte[] output  = default;
			int	 index = default;

			try
			{
				// The output keeps one byte from each fixed-size group of input bytes, taking the
				// byte at index times the stride. Leftover input bytes that do not fill a group
				// are dropped.
				output = new byte[ bytes.Length /
					NumericConstants.ReadInt32(12772) ];

				for( index = NumericConstants.ReadInt32(12776);
					index < output.Length;
					index += NumericConstants.ReadInt32(12784) )
				{
					output[ index ] = bytes[ index * NumericConstants.ReadInt32(12780) ];
				}

				return output;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogBlockCopyFailure( ex, bytes, output, index );
				throw;
			}
		}

		internal static string InsertSeparatorEvery( string text, string separator, int width )
		{
			int	index = default;
			string result = default;

			try
			{
				index = NumericConstants.ReadInt32(12788);
				result = string.Empty;

				// The width must be positive, because the index advances by width on every pass.
				// Math.Min shortens the last chunk to whatever characters remain.
				while( index < text.Length )
				{
					result =
						result + text.Substring( index, Math.Min( width, text.Length - index ) ) + separator;

					index += width;
				}

				// Every chunk is followed by the separator, so the one after the last chunk is cut
				// off here.
				if( result.EndsWith( separator ) )
				{
					result = result.Substring( NumericConstants.ReadInt32(12792), result.Length - separator.Length );
				}

				return result;
			}
			catch( Exception ex )
			{
				ErrorReporter.LogFormatFailure( ex, text, separator, width, index, result );
				throw;
			}
		}


		internal static void SplitBytesAt( byte[] source, out byte[] head, out byte[] tail, int index )
		{
			head = null;
			tail = null;

			try
			{

				// The head gets the first index bytes and the tail gets the rest. An index below
				// zero or past source.Length throws, and the catch logs and rethrows.
				head = new byte[ index ];

				Array.Copy( source,
					NumericConstants.ReadInt32(12796), head,
					NumericConstants.ReadInt32(12800),
					index );

				tail = new byte[ source.Length - index ];

				Array.Copy( source,
					index, tail,
					NumericConstants.ReadInt32(12804),
					tail.Length );

			}
			catch( Exception ex )
			{
				ErrorReporter.LogCopyFailure( ex, source, head, tail, index );
				throw;
			}
		}


		internal static string EncodeBangs( string text )
		{
			try
			{

				// Replace runs only when the marker is present, so text without a marker is
				// returned as the same instance.
				if( text.IndexOf( BangMarker ) != NumericConstants.ReadInt32(12808) )
				{
					return text.Replace( BangMarker, TildeBangMarker );
				}

				return text;


			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, text );
				throw;
			}
		}

		internal static string DecodeBangs( string text )
		{
			try
			{

				// This reverses EncodeBangs by turning each TildeBangMarker back into BangMarker.
				// A null text throws, and the catch logs and rethrows.
				return text.Replace( TildeBangMarker, BangMarker );

			}
			catch( Exception ex )
			{
				ErrorReporter.LogGetFailure( ex, text );
				throw;
			}
		} 

		internal static void InvertBytesInPlace( byte[] bytes )
		{
			int index = default;

			try
			{
				for( index = NumericConstants.ReadInt32(12812); 
					 index < bytes.Length;
					 index += NumericConstants.ReadInt32(12816) )
				{
					// Each byte is complemented in place. The caller's array is changed and
					// nothing is returned.
					bytes[ index ] = (byte)~bytes[ index ];
				}
			}
			catch( Exception ex )
			{
				ErrorReporter.LogSetFailure( ex, bytes, index );
				throw;
			}
		}
	}
}
