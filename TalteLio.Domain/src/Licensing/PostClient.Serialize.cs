/*
 * Serializes a PostClient into one byte array in two passes. The sizing pass tests bits in State,
 * sets a flag for each section that is present, and adds that section's size to totalLength.
 * Blocks whose size depends on their content, such as the product name, signature and assembly
 * details, are built during this pass. The writing pass allocates the array, writes State as a
 * header, and copies the sections in a fixed order that a reader must follow. If Key is needed and
 * null, the method calls itself with a narrowed State and signs that output with Hasher.Hash.
 */
namespace Licensing
{
    using System;
    using System.IO;

    internal partial class PostClient
    {
        /// <summary>
        /// Changes State, Licensor and possibly Key on the instance as side effects. Most bits it
        /// sets on State stay set, so a later call includes every such section an earlier call
        /// included. The bits tied to LicenseSourceValue and ExtendedState are the exception,
        /// because they follow the current values.
        /// </summary>
        internal byte[] Serialize()
        {
            // All locals are declared before the try so that the catch block can report whatever
            // values they held when the failure happened.
            byte[] productNameBlock = null;
            int totalLength = 0;
            AccessFlags savedState = default(AccessFlags);
            byte[] unsignedData = null;
            byte[] productNameBytes = null;
            byte[] productNameLength = null;
            byte[] assemblyBlock = null;
            MemoryStream assemblyStream = null;
            BinaryWriter assemblyWriter = null;
            byte[] publicKeyToken = null;
            byte[] signature2Block = null;
            byte[] signature2Bytes = null;
            byte[] signature2Length = null;
            byte[] payloadBlock = null;
            byte[] payloadBytes = null;
            byte[] payloadLength = null;
            byte[] result = null;
            int offset = 0;
            byte[] buffer = null;

            try
            {
                // This base size covers the State header, which the writing pass places first,
                // before any optional section.
                totalLength = NumericConstants.ReadInt32(9003);

                // Each sizing step follows the same pattern: test a mask on State, set a flag bit,
                // and add a size. A fixed size added here must equal the offset advance of the
                // matching write below, or later sections land at the wrong place.
                if (((int)State & NumericConstants.ReadInt32(9007)) != NumericConstants.ReadInt32(9011))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9015));
                    totalLength += NumericConstants.ReadInt32(9019);
                }

                // The Key section is taken only when one mask finds a bit set and a second mask
                // finds its bits clear.
                if (((int)State & NumericConstants.ReadInt32(9023)) != NumericConstants.ReadInt32(9027) && ((int)State & NumericConstants.ReadInt32(9031)) == NumericConstants.ReadInt32(9035))
                {
                    // The caller's State is kept here so that the narrowing below can be undone
                    // once the unsigned bytes exist.
                    savedState = State;

                    // The two ANDs clear bits and the OR sets one. The recursive Serialize call
                    // below lays out its output from this narrowed State, not from the caller's
                    // State.
                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(9039));
                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(9043));
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9047));

                    // Key is only computed when it is null. A non-null Key is reused as is, so
                    // later changes to other fields do not refresh it unless Key is cleared first.
                    if (Key == null)
                    {
                        // If the recursive call fails, its own catch reports the failure and
                        // rethrows, and then this call's catch reports the same failure again.
                        unsignedData = Serialize();
                        Key = Hasher.Hash(Signature, unsignedData);
                    }

                    // Assigning from savedState throws away any changes the recursive call made to
                    // State, then adds one more flag bit.
                    State = (AccessFlags)((int)savedState | NumericConstants.ReadInt32(9051));
                    totalLength += Key.Length;
                }

                if (((int)State & NumericConstants.ReadInt32(9055)) != NumericConstants.ReadInt32(9059))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9063));
                    totalLength += NumericConstants.ReadInt32(9067);
                }

                if (((int)State & NumericConstants.ReadInt32(9071)) != NumericConstants.ReadInt32(9075))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9079));
                    totalLength += NumericConstants.ReadInt32(9083);
                }

                if (((int)State & NumericConstants.ReadInt32(9087)) != NumericConstants.ReadInt32(9091))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9095));
                    // This size counts the Nonce bytes plus room for the short length prefix
                    // written before them in the writing pass.
                    totalLength += Nonce.Length + NumericConstants.ReadInt32(9099);
                }

                if (((int)State & NumericConstants.ReadInt32(9103)) != NumericConstants.ReadInt32(9107))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9111));
                    // Encoding.UTF8.GetBytes throws ArgumentNullException when ProductName is
                    // null. For example, "abc" encodes to 3 bytes, and the ushort cast makes a
                    // 2-byte prefix holding 3.
                    productNameBytes = System.Text.Encoding.UTF8.GetBytes(ProductName);
                    productNameLength = System.BitConverter.GetBytes((ushort)productNameBytes.Length);
                    // The block is built now because its size must be known before the array is
                    // allocated. The writing pass copies it unchanged when the same bit is set.
                    productNameBlock = new byte[productNameBytes.Length + NumericConstants.ReadInt32(9115)];
                    productNameLength.CopyTo(productNameBlock, NumericConstants.ReadInt32(9119));
                    productNameBytes.CopyTo(productNameBlock, NumericConstants.ReadInt32(9123));
                    totalLength += productNameBlock.Length;
                }

                // The sections from here through the assembly block add fixed sizes. Each must
                // match the advance of its write below.
                if (((int)State & NumericConstants.ReadInt32(9127)) != NumericConstants.ReadInt32(9131))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9135));
                    totalLength += NumericConstants.ReadInt32(9139);
                }

                if (((int)State & NumericConstants.ReadInt32(9143)) != NumericConstants.ReadInt32(9147))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9151));
                    totalLength += NumericConstants.ReadInt32(9155);
                }

                if (((int)State & NumericConstants.ReadInt32(9159)) != NumericConstants.ReadInt32(9163))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9167));
                    totalLength += NumericConstants.ReadInt32(9171);
                }

                if (((int)State & NumericConstants.ReadInt32(9175)) != NumericConstants.ReadInt32(9179))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9183));
                    totalLength += NumericConstants.ReadInt32(9187);
                }

                if (((int)State & NumericConstants.ReadInt32(9191)) != NumericConstants.ReadInt32(9195))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9199));
                    totalLength += NumericConstants.ReadInt32(9203);
                }

                if (((int)State & NumericConstants.ReadInt32(9207)) != NumericConstants.ReadInt32(9211))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9215));
                    totalLength += NumericConstants.ReadInt32(9219);
                }

                if (((int)State & NumericConstants.ReadInt32(9223)) != NumericConstants.ReadInt32(9227))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9231));
                    totalLength += NumericConstants.ReadInt32(9235);
                }

                if (((int)State & NumericConstants.ReadInt32(9239)) != NumericConstants.ReadInt32(9243))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9247));
                    totalLength += NumericConstants.ReadInt32(9251);
                }

                assemblyBlock = null;
                if (((int)State & NumericConstants.ReadInt32(9255)) != NumericConstants.ReadInt32(9259))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9263));

                    // Licensor is reset to its starting value on every call, so bits that came
                    // from an earlier ProviderAssemblyName do not carry over into this one.
                    Licensor = (ResourceFlags)NumericConstants.ReadInt32(9267);

                    if (ProviderAssemblyName != null)
                    {
                        // Each bit below is ORed in only when its condition holds. If
                        // ProviderAssemblyName is null, Licensor keeps its starting value.
                        if (!StringUtilities.IsNullOrEmpty(ProviderAssemblyName.Name))
                            Licensor = (ResourceFlags)((int)Licensor | NumericConstants.ReadInt32(9271));
                        // A version part is included only when it lies between a lower and an
                        // upper bound. System.Version reports -1 for an undefined Build or
                        // Revision, so the lower bound decides whether such a part is written.
                        if (ProviderAssemblyName.Version.Major < NumericConstants.ReadInt32(9275))
                        {
                            if (ProviderAssemblyName.Version.Major >= NumericConstants.ReadInt32(9279))
                                Licensor = (ResourceFlags)((int)Licensor | NumericConstants.ReadInt32(9283));
                        }
                        if (ProviderAssemblyName.Version.Minor < NumericConstants.ReadInt32(9287))
                        {
                            if (ProviderAssemblyName.Version.Minor >= NumericConstants.ReadInt32(9291))
                                Licensor = (ResourceFlags)((int)Licensor | NumericConstants.ReadInt32(9295));
                        }
                        if (ProviderAssemblyName.Version.Build < NumericConstants.ReadInt32(9299))
                        {
                            if (ProviderAssemblyName.Version.Build >= NumericConstants.ReadInt32(9303))
                                Licensor = (ResourceFlags)((int)Licensor | NumericConstants.ReadInt32(9307));
                        }
                        if (ProviderAssemblyName.Version.Revision < NumericConstants.ReadInt32(9311))
                        {
                            if (ProviderAssemblyName.Version.Revision >= NumericConstants.ReadInt32(9315))
                                Licensor = (ResourceFlags)((int)Licensor | NumericConstants.ReadInt32(9319));
                        }
                        if (!StringUtilities.IsNullOrEmpty(ProviderAssemblyName.GetPublicKeyToken()))
                            Licensor = (ResourceFlags)((int)Licensor | NumericConstants.ReadInt32(9323));
                    }

                    assemblyStream = new MemoryStream();
                    // BinaryWriter always writes little-endian integers, and it writes a string as
                    // a 7-bit-encoded length followed by UTF-8 bytes. The other sections use
                    // BitConverter, which follows the byte order of the machine.
                    assemblyWriter = new BinaryWriter(assemblyStream, System.Text.Encoding.UTF8);

                    // The Licensor byte is written first so that a reader knows which assembly
                    // parts follow. Each part below is gated by the same bit that was set above.
                    assemblyWriter.Write((byte)Licensor);
                    if (((int)Licensor & NumericConstants.ReadInt32(9327)) != 0x0)
                        assemblyWriter.Write(ProviderAssemblyName.Name);
                    if (((int)Licensor & NumericConstants.ReadInt32(9331)) != 0x0)
                        assemblyWriter.Write(ProviderAssemblyName.Version.Major);
                    if (((int)Licensor & NumericConstants.ReadInt32(9335)) != 0x0)
                        assemblyWriter.Write(ProviderAssemblyName.Version.Minor);
                    if (((int)Licensor & NumericConstants.ReadInt32(9339)) != 0x0)
                        assemblyWriter.Write(ProviderAssemblyName.Version.Build);
                    if (((int)Licensor & NumericConstants.ReadInt32(9343)) != 0x0)
                        assemblyWriter.Write(ProviderAssemblyName.Version.Revision);
                    if (((int)Licensor & NumericConstants.ReadInt32(9347)) != 0x0)
                    {
                        publicKeyToken = ProviderAssemblyName.GetPublicKeyToken();
                        // When there is no token, a zero-filled array of fixed length is written
                        // instead, so the block still holds a token entry whenever its bit is set.
                        if (publicKeyToken == null)
                            publicKeyToken = new byte[NumericConstants.ReadInt32(9351)];
                        assemblyWriter.Write(publicKeyToken);
                    }
                    // ToArray is called before Close, and the size of the finished block goes into
                    // the total.
                    assemblyBlock = assemblyStream.ToArray();
                    totalLength += assemblyBlock.Length;
                    // Closing the BinaryWriter also closes the MemoryStream underneath it.
                    assemblyWriter.Close();
                }

                signature2Block = null;
                if (((int)State & NumericConstants.ReadInt32(9355)) != NumericConstants.ReadInt32(9359))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9363));
                    // Signature2 uses the same layout as the product name block: a ushort length
                    // prefix followed by the UTF-8 bytes.
                    signature2Bytes = System.Text.Encoding.UTF8.GetBytes(Signature2);
                    signature2Length = System.BitConverter.GetBytes((ushort)signature2Bytes.Length);
                    signature2Block = new byte[signature2Bytes.Length + NumericConstants.ReadInt32(9367)];
                    signature2Length.CopyTo(signature2Block, NumericConstants.ReadInt32(9371));
                    signature2Bytes.CopyTo(signature2Block, NumericConstants.ReadInt32(9375));
                    totalLength += signature2Block.Length;
                }

                if (((int)State & NumericConstants.ReadInt32(9379)) != NumericConstants.ReadInt32(9383))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9387));
                    // Payload2 takes its bytes plus room for the one-byte length that is written
                    // ahead of it.
                    totalLength += Payload2.Length + NumericConstants.ReadInt32(9391);
                }

                if (((int)State & NumericConstants.ReadInt32(9395)) != NumericConstants.ReadInt32(9399))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9403));
                    totalLength += NumericConstants.ReadInt32(9407);
                }

                payloadBlock = null;
                // Payload uses the same layout as the product name and Signature2 blocks: a ushort
                // length followed by the UTF-8 bytes.
                if (((int)State & NumericConstants.ReadInt32(9411)) != NumericConstants.ReadInt32(9415))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9419));
                    payloadBytes = System.Text.Encoding.UTF8.GetBytes(Payload);
                    payloadLength = System.BitConverter.GetBytes((ushort)payloadBytes.Length);
                    payloadBlock = new byte[payloadBytes.Length + NumericConstants.ReadInt32(9423)];
                    payloadLength.CopyTo(payloadBlock, NumericConstants.ReadInt32(9427));
                    payloadBytes.CopyTo(payloadBlock, NumericConstants.ReadInt32(9431));
                    totalLength += payloadBlock.Length;
                }

                if (((int)State & NumericConstants.ReadInt32(9435)) != NumericConstants.ReadInt32(9439))
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9443));
                    totalLength += NumericConstants.ReadInt32(9447);
                }

                // Unlike the sections above, this bit follows the value. It is set when
                // LicenseSourceValue is nonzero and cleared when it is zero, so a stale bit does
                // not outlive the value.
                if (LicenseSourceValue != 0x0)
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9451));
                    totalLength += NumericConstants.ReadInt32(9455);
                }
                else
                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(9459));

                // ExtendedState is handled the same way: its presence bit is set or cleared to
                // match whether the value is nonzero.
                if (ExtendedState != 0x0)
                {
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9463));
                    totalLength += NumericConstants.ReadInt32(9467);
                }
                else
                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(9471));
                // These two sections are gated by bits of ExtendedState itself, not by State. In
                // the output they follow the ExtendedState byte.
                if (((int)ExtendedState & NumericConstants.ReadInt32(9475)) != 0x0)
                    totalLength += NumericConstants.ReadInt32(9479);
                if (((int)ExtendedState & NumericConstants.ReadInt32(9483)) != 0x0)
                    totalLength += Checksum.Length + NumericConstants.ReadInt32(9487);

                // The array is sized from the total gathered above. Every write below advances
                // offset by the size that pass counted for that section.
                result = new byte[totalLength];
                offset = NumericConstants.ReadInt32(9491);
                // The header takes State after every bit was set or cleared during the sizing
                // pass, so it tells a reader which sections follow.
                buffer = System.BitConverter.GetBytes((uint)State);
                buffer.CopyTo(result, offset);
                offset += NumericConstants.ReadInt32(9495);

                if (((int)State & NumericConstants.ReadInt32(9499)) != NumericConstants.ReadInt32(9503))
                {
                    // BitConverter uses the machine's byte order. It does so here and in every
                    // BitConverter write below.
                    buffer = System.BitConverter.GetBytes((int)Provider);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9507);
                }
                if (((int)State & NumericConstants.ReadInt32(9511)) != NumericConstants.ReadInt32(9515))
                {
                    // ToFileTime converts to UTC file time as a long. It throws
                    // ArgumentOutOfRangeException for times before the file-time epoch.
                    buffer = System.BitConverter.GetBytes(BaseDate.ToFileTime());
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9519);
                }

                if (((int)State & NumericConstants.ReadInt32(9523)) != NumericConstants.ReadInt32(9527))
                {
                    // ExpiresAt uses the same file-time encoding as BaseDate.
                    buffer = System.BitConverter.GetBytes(ExpiresAt.ToFileTime());
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9531);
                }

                if (((int)State & NumericConstants.ReadInt32(9535)) != NumericConstants.ReadInt32(9539))
                {
                    // The Nonce length goes in a short, followed directly by the Nonce bytes.
                    buffer = System.BitConverter.GetBytes((short)Nonce.Length);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9543);
                    Nonce.CopyTo(result, offset);
                    offset += Nonce.Length;
                }

                if (((int)State & NumericConstants.ReadInt32(9547)) != NumericConstants.ReadInt32(9551))
                {
                    buffer = System.BitConverter.GetBytes(MinimumValue);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9555);
                }

                if (((int)State & NumericConstants.ReadInt32(9559)) != NumericConstants.ReadInt32(9563))
                {
                    buffer = System.BitConverter.GetBytes(EndOffset);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9567);
                }

                if (((int)State & NumericConstants.ReadInt32(9571)) != NumericConstants.ReadInt32(9575))
                {
                    buffer = System.BitConverter.GetBytes(StartDay);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9579);
                }

                if (((int)State & NumericConstants.ReadInt32(9583)) != NumericConstants.ReadInt32(9587))
                {
                    buffer = System.BitConverter.GetBytes(EndDay);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9591);
                }

                if (((int)State & NumericConstants.ReadInt32(9595)) != NumericConstants.ReadInt32(9599))
                {
                    // MajorRank is stored in one byte, so only its low 8 bits are kept.
                    result[offset] = (byte)MajorRank;
                    offset += NumericConstants.ReadInt32(9603);
                }

                if (((int)State & NumericConstants.ReadInt32(9607)) != NumericConstants.ReadInt32(9611))
                {
                    buffer = System.BitConverter.GetBytes(MinorRank);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9615);
                }
                if (((int)State & NumericConstants.ReadInt32(9619)) != NumericConstants.ReadInt32(9623))
                {
                    buffer = System.BitConverter.GetBytes(LevelValue);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9627);
                }

                if (((int)State & NumericConstants.ReadInt32(9631)) != NumericConstants.ReadInt32(9635))
                {
                    buffer = System.BitConverter.GetBytes(rankValue);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9639);
                }

                if (((int)State & NumericConstants.ReadInt32(9643)) != NumericConstants.ReadInt32(9647))
                {
                    // productNameBlock was built in the sizing pass under the same bit, so it is
                    // not null when this branch runs.
                    productNameBlock.CopyTo(result, offset);
                    offset += productNameBlock.Length;
                }

                // Key is written only when its bit is set, Key is non-null, and Key is longer than
                // a minimum length read from NumericConstants.
                if (((int)State & NumericConstants.ReadInt32(9651)) != NumericConstants.ReadInt32(9655) && Key != null && Key.Length > NumericConstants.ReadInt32(9659))
                {
                    Key.CopyTo(result, offset);
                    offset += Key.Length;
                }

                if (((int)State & NumericConstants.ReadInt32(9663)) != NumericConstants.ReadInt32(9667))
                {
                    // assemblyBlock holds the Licensor byte and the chosen parts, as built by the
                    // BinaryWriter above.
                    assemblyBlock.CopyTo(result, offset);
                    offset += assemblyBlock.Length;
                }
                if (((int)State & NumericConstants.ReadInt32(9671)) != NumericConstants.ReadInt32(9675))
                {
                    signature2Block.CopyTo(result, offset);
                    offset += signature2Block.Length;
                }
                if (((int)State & NumericConstants.ReadInt32(9679)) != NumericConstants.ReadInt32(9683))
                {
                    // The Payload2 length goes in a single byte, so only its low 8 bits are kept.
                    // The Payload2 bytes follow directly.
                    result[offset] = (byte)Payload2.Length;
                    offset += NumericConstants.ReadInt32(9687);
                    Payload2.CopyTo(result, offset);
                    offset += Payload2.Length;
                }
                if (((int)State & NumericConstants.ReadInt32(9691)) != NumericConstants.ReadInt32(9695))
                {
                    // TrialSpan is stored as its Ticks count, a long.
                    buffer = System.BitConverter.GetBytes(TrialSpan.Ticks);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9699);
                }
                if (((int)State & NumericConstants.ReadInt32(9703)) != NumericConstants.ReadInt32(9707))
                {
                    payloadBlock.CopyTo(result, offset);
                    offset += payloadBlock.Length;
                }
                if (((int)State & NumericConstants.ReadInt32(9711)) != NumericConstants.ReadInt32(9715))
                {
                    buffer = System.BitConverter.GetBytes(Generation);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9719);
                }
                if (((int)State & NumericConstants.ReadInt32(9723)) != NumericConstants.ReadInt32(9727))
                {
                    // LicenseSourceValue is written as one byte. Its bit is set only when the
                    // value is nonzero.
                    result[offset] = (byte)LicenseSourceValue;
                    offset += NumericConstants.ReadInt32(9731);
                }
                if (((int)State & NumericConstants.ReadInt32(9735)) != NumericConstants.ReadInt32(9739))
                {
                    // ExtendedState is also a single byte. A reader needs it to know whether the
                    // lastCheck and Checksum sections follow.
                    result[offset] = (byte)ExtendedState;
                    offset += NumericConstants.ReadInt32(9743);
                }
                if (((int)ExtendedState & NumericConstants.ReadInt32(9747)) != 0x0)
                {
                    // lastCheck uses the same file-time encoding as BaseDate and ExpiresAt.
                    buffer = System.BitConverter.GetBytes(lastCheck.ToFileTime());
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9751);
                }
                if (((int)ExtendedState & NumericConstants.ReadInt32(9755)) != 0x0)
                {
                    // Checksum uses the same layout as Nonce: a short length followed by the
                    // Checksum bytes.
                    buffer = System.BitConverter.GetBytes((short)Checksum.Length);
                    buffer.CopyTo(result, offset);
                    offset += NumericConstants.ReadInt32(9759);
                    Checksum.CopyTo(result, offset);
                    offset += Checksum.Length;
                }
                return result;
            }
            catch (System.Exception exception)
            {
                // On failure, the instance and every local are gathered into one array and passed
                // to ErrorReporter.LogChangedDataFailure. Locals for steps that never ran are
                // still null or zero.
                object[] state = new object[NumericConstants.ReadInt32(9763)];
                state[NumericConstants.ReadInt32(9767)] = this;
                state[NumericConstants.ReadInt32(9771)] = productNameBlock;
                state[NumericConstants.ReadInt32(9775)] = totalLength;
                state[NumericConstants.ReadInt32(9779)] = savedState;
                state[NumericConstants.ReadInt32(9783)] = unsignedData;
                state[NumericConstants.ReadInt32(9787)] = productNameBytes;
                state[NumericConstants.ReadInt32(9791)] = productNameLength;
                state[NumericConstants.ReadInt32(9795)] = assemblyBlock;
                state[NumericConstants.ReadInt32(9799)] = assemblyStream;
                state[NumericConstants.ReadInt32(9803)] = assemblyWriter;
                state[NumericConstants.ReadInt32(9807)] = publicKeyToken;
                state[NumericConstants.ReadInt32(9811)] = signature2Block;
                state[NumericConstants.ReadInt32(9815)] = signature2Bytes;
                state[NumericConstants.ReadInt32(9819)] = signature2Length;
                state[NumericConstants.ReadInt32(9823)] = payloadBlock;
                state[NumericConstants.ReadInt32(9827)] = payloadBytes;
                state[NumericConstants.ReadInt32(9831)] = payloadLength;
                state[NumericConstants.ReadInt32(9835)] = result;
                state[NumericConstants.ReadInt32(9839)] = offset;
                state[NumericConstants.ReadInt32(9843)] = buffer;
                ErrorReporter.LogChangedDataFailure(exception, state);
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see the real failure after it has been logged.
                throw;
            }
        }
    }
}
