/*
 * Sends form-encoded POST requests to the configured server and unwraps the reply, and exposes a
 * lock flag and a payload that live in the shared State bit flags and the Payload field. The
 * getters and Export first call ValidateConnectionKey, and the setters refuse to run unless
 * IsInitialized is true. Export returns Payload unchanged unless the ProtectLicenseKey bit is set;
 * otherwise it encrypts an IV whose first four bytes hold a modified State. Each member attaches
 * its local values to a caught exception through ErrorReporter and then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

namespace Licensing
{
    internal partial class PostClient
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        public string Post(string pPath, string[] pParameterNames, string[] pParameterValues)
        {
            // The locals are declared outside the try so the catch block can report whatever was
            // built before the failure, with null for any step not reached.
            String url = null;
            HttpWebRequest wr = null;
            String post = null;
            Byte[] postByte = null;
            Stream rs = null;
            WebResponse wresp = null;
            StreamReader sr = null;
            String resultString = null;
            XmlDocument resultXml = null;

            try
            {
                // A null or empty Endpoint fails here, before any URL is built.
                if (Endpoint == null || Endpoint.Length == 0) throw new InvalidOperationException("Unknown server");

                url = StringHelper.AppendPathToUrl(Endpoint, pPath);
                wr = (HttpWebRequest)WebRequest.Create(url);
                SetSecurityProtocol(wr);
                wr.Method = "POST";
                wr.ContentType = "application/x-www-form-urlencoded";

                post = StringHelper.ArrayToPostUrl(pParameterNames, pParameterValues);
                // The body is encoded as ASCII, so ContentLength is the byte count of the post
                // string.
                postByte = System.Text.Encoding.ASCII.GetBytes(post);
                wr.ContentLength = postByte.Length;

                // When the encoded body is empty, the request stream is never opened and
                // ContentLength stays 0.
                if (postByte.Length > 0)
                {
                    rs = wr.GetRequestStream();
                    rs.Write(postByte, 0, postByte.Length);
                    rs.Close();
                }

                wresp = wr.GetResponse();
                sr = new StreamReader(wresp.GetResponseStream());
                resultString = sr.ReadToEnd();

                // An empty reply skips XML parsing and goes straight to the marker check.
                if (resultString.Length > 0)
                {
                    try
                    {
                        resultXml = new XmlDocument();
                        // With a null XmlResolver, LoadXml does not fetch external DTDs or
                        // entities.
                        resultXml.XmlResolver = null;
                        resultXml.LoadXml(resultString);
                        // Only the root element's text content is kept; for example, a reply of
                        // <string>OK</string> becomes "OK".
                        resultString = resultXml.DocumentElement.InnerText;
                    }
                    catch
                    {
                        // Any parse failure, including a missing root element, is replaced by this
                        // generic exception, which the outer catch then reports and rethrows.
                        throw new Exception("Unrecognized response from server");
                    }
                }
                // A reply that begins with the back-end marker becomes a ReportedException that
                // carries only the text after the marker.
                if (resultString.StartsWith(ReportedException.backEndErrorMessageMarker))
                {
                    throw new ReportedException(resultString.Substring(ReportedException.backEndErrorMessageMarker.Length));
                }
                return resultString;
            }
            catch (System.Exception ex)
            {
                ErrorReporter.AddObjectToErrorData(ex, new object[]
                {
                    this,
                    pPath,
                    pParameterNames,
                    pParameterValues,
                    url,
                    wr,
                    post,
                    postByte,
                    rs,
                    wresp,
                    sr,
                    resultString,
                    resultXml
                });
                // A bare throw keeps the original stack trace after the error data is attached.
                throw;
            }
        }

        public bool IsLocked
        {
            get
            {
                try
                {
                    ValidateConnectionKey();
                    // The product counts as locked exactly when the Unlicensed bit is set in
                    // State.
                    return (State & ProductDebugFlags.Unlicensed) != 0;
                }
                catch (Exception ex)
                {
                    ErrorReporter.AddObjectToErrorData(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized) throw new InvalidOperationException("TalteLio debug build required");
                    if (value)
                    {
                        State |= ProductDebugFlags.Unlicensed;
                    }
                    else
                    {
                        State &= ~ProductDebugFlags.Unlicensed;
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.AddObjectToErrorData(ex, this, value);
                    throw;
                }
            }
        }

        public string Data
        {
            get
            {
                try
                {
                    ValidateConnectionKey();
                    return Payload;
                }
                catch (Exception ex)
                {
                    ErrorReporter.AddObjectToErrorData(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized) throw new InvalidOperationException("TalteLio debug build required");
                    Payload = value;
                    // A payload longer than four characters turns ProtectLicenseKey on; a null
                    // payload or one of up to four characters turns it off, so Export returns it
                    // unencrypted.
                    if (Payload != null && Payload.Length > 4)
                    {
                        State |= ProductDebugFlags.ProtectLicenseKey;
                    }
                    else
                    {
                        State &= ~ProductDebugFlags.ProtectLicenseKey;
                    }

                }
                catch (Exception ex)
                {
                    ErrorReporter.AddObjectToErrorData(ex, this, value);
                    throw;
                }
            }
        }

        public string Export()
        {
            ProductDebugFlags protectionKey = 0;
            Byte[] iv = null;
            Byte[] protectionkeyArray = null;
            String result = null;

            try
            {
                ValidateConnectionKey();
                try
                {
                    if ((State & ProductDebugFlags.ProtectLicenseKey) != ProductDebugFlags.ProtectLicenseKey) return Payload;

                    // The full State is saved here so the finally block can undo the temporary bit
                    // changes below, whether encryption succeeds or throws.
                    protectionKey = State;
                    try
                    {
                        if (Key != null)
                        {
                            State &= ~ProductDebugFlags.ProtectLicenseKey;
                            State |= ProductDebugFlags.Unlicensed;
                            iv = GetIvForEncryption();
                            protectionkeyArray = BitConverter.GetBytes((Int32)State);
                            // The adjusted State (ProtectLicenseKey cleared, Unlicensed set) is
                            // converted to four bytes in machine byte order and written over the
                            // start of the IV, so the IV must be at least four bytes long or
                            // CopyTo throws.
                            protectionkeyArray.CopyTo(iv, 0);
                            // A zero key length for Signature selects EncryptToString; any other
                            // length selects EncryptToHexString.
                            result = EncryptionLogic.GetKeyLength(Signature) == 0 ? EncryptionLogic.EncryptToString(iv, Key) : EncryptionLogic.EncryptToHexString(iv, Key);
                            return result;
                        }
                    }
                    finally
                    {
                        State = protectionKey;
                    }
                }
                catch
                {
                }
                // This point is reached when Key is null or when any step in the inner block
                // threw, because the empty catch discards those errors; as a result, the outer
                // catch mostly sees failures from ValidateConnectionKey.
                return string.Empty;
            }
            catch (Exception ex)
            {
                ErrorReporter.AddObjectToErrorData(ex, this, protectionKey, iv, protectionkeyArray, result);
                throw;
            }
        }
    }
}
