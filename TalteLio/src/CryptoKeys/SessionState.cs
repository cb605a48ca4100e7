/*
 * Keeps a string key/value table (Items) that is read lazily from an IStateStorage and written
 * back as one byte block. Prepare loads the table on its first call only; Load passes the stored
 * bytes through SetBytes and SplitFields, which rebuild Items from alternating key and value
 * fields. Save, Flush and Commit each serialize the whole table through StateWriter and hand the
 * bytes to Storage.
 */
using System;
using System.Collections;
using System.Text;

namespace CryptoKeys
{
    internal class SessionState
    {
        internal IStateStorage Storage;
        internal Hashtable Items;
        /// <summary>
        /// Set by Load as well as by EnsureLoaded, so a direct Load call also keeps Prepare from
        /// loading a second time.
        /// </summary>
        private Boolean loaded;

        public SessionState(IStateStorage storage)
        {
            Items = new Hashtable();
            loaded = false;
            this.Storage = storage;
        }

        private void EnsureLoaded()
        {
            if (false == loaded)
            {
                Load();
                loaded = true;
            }
        }

        public void Save()
        {
            Boolean saved = TrySave();
        }

        /// <summary>
        /// Returns true whatever Storage.TrySave reports. An empty Items makes the writer return
        /// null, which is replaced by a two-byte zero block, so Storage is always given data.
        /// </summary>
        internal virtual Boolean TrySave()
        {
            Byte[] data = null;

            data = ToByteArray();
            if (data == null)
            {
                data = new Byte[2];
            }

            if (data != null)
            {
                Storage.TrySave(data);
            }

            return true;
        }

        internal virtual void Load()
        {
            Byte[] data = null;

            loaded = true;
            data = Storage.Load();
            if (data != null)
            {
                // The two-byte block TrySave stores for an empty Items set is ignored and leaves
                // Items as it is.
                if (data.Length > 2)
                {
                    SetBytes(data);
                }
            }
        }

        internal void Flush()
        {
            Boolean saved = TrySave();
        }

        internal void Prepare()
        {
            EnsureLoaded();
        }

        internal void Commit()
        {
            Boolean saved = TrySave();
        }

        /// <summary>
        /// Writes each entry as a key field and then a value field in Items' enumeration order.
        /// Values go through ToString, and a null value becomes a null field, which SplitFields
        /// reads back as null.
        /// </summary>
        private Byte[] ToByteArray()
        {
            StateWriter writer = null;

            writer = new StateWriter();
            foreach (String key in Items.Keys)
            {
                writer.WriteField(key.ToString());
                Object value = Items[key];
                writer.WriteField(value != null ? value.ToString() : null);
            }

            return writer.ToByteArray();
        }

        private void SetBytes(Byte[] data)
        {
            String text = null;
            ArrayList fields = null;

            // Clearing first means stored data replaces the current entries rather than merging
            // into them.
            Items.Clear();
            if (data != null)
            {
                text = UTF8Encoding.UTF8.GetString(data, 0, data.Length);
                fields = SplitFields(text);
                // Even positions are keys and the following odd positions their values, matching
                // the order ToByteArray writes them.
                for (Int32 index = 0; index < fields.Count; index += 2)
                {
                    Items[fields[index]] = fields[index + 1];
                }
            }
        }

        /// <summary>
        /// Splits on each '=' that has no '~' before it and unescapes each field. An empty field
        /// becomes null, "NULL" becomes an empty string and "~NULL" becomes "NULL". For example,
        /// "a=NULL==" yields a, an empty string and null.
        /// </summary>
        internal static ArrayList SplitFields(String text)
        {
            ArrayList fields = null;
            Int32 position = 0;
            Int32 start = 0;
            Int32 separatorIndex = 0;
            String last = null;
            String field = null;

            fields = new ArrayList();
            if (text == null || text.Length == 0)
            {
                return fields;
            }

            position = 0;
            start = position;
            while (position < text.Length)
            {
                separatorIndex = text.IndexOf('=', position);
                if (separatorIndex == -1)
                {
                    // Text after the last separator becomes a final field, while a trailing '='
                    // adds no empty field.
                    last = text.Substring(position, text.Length - position);
                    last = EncodingUtils.Unescape(last);
                    fields.Add(last);
                    break;
                }
                // The check keeps the lookback from reading before the start of the text.
                if (separatorIndex > 0)
                {
                    // An escaped '=' is stepped over without moving start, so it stays inside the
                    // current field for Unescape.
                    if (text[separatorIndex - 1] == '~')
                    {
                        position = separatorIndex + 1;
                        continue;
                    }
                }

                if (separatorIndex == start)
                {
                    fields.Add(null);
                }
                else
                {
                    field = text.Substring(start, separatorIndex - start);
                    field = EncodingUtils.Unescape(field);
                    if (field == "NULL")
                    {
                        field = String.Empty;
                    }
                    else if (field == "~NULL")
                    {
                        field = "NULL";
                    }

                    fields.Add(field);
                }

                position = separatorIndex + 1;
                start = position;
            }

            return fields;
        }
    }
}
