using System;
using System.Collections.Generic;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// Audit trail entry
    /// </summary>
    public class Audit
    {
        #region Public Properties

        /// <summary>
        /// ID
        /// </summary>
        public long AuditId { get; set; }
        /// <summary>
        /// Entity Type metadata
        /// </summary>
        public string EntityType { get; set; }
        /// <summary>
        /// Entity Key
        /// </summary>
        public Guid? EntityPk { get; set; }
        /// <summary>
        /// Entity Name metadata
        /// </summary>
        public string EntityName { get; set; }
        /// <summary>
        /// Context of the Entity
        /// </summary>
        public string EntityContext { get; set; }
        /// <summary>
        /// Add, Update or Delete
        /// </summary>
        public string Action { get; set; }
        /// <summary>
        /// Saved object before the update
        /// </summary>
        public string OldData { get; set; }
        /// <summary>
        /// Saved object after the update
        /// </summary>
        public string NewData { get; set; }
        /// <summary>
        /// Date the Audit was recorded
        /// </summary>
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// User that recorded the Audit entry
        /// </summary>
        public Guid UpdatedById { get; set; }

        /// <summary>
        /// A programitic construct instead of a stored state
        /// </summary>
        public string ChangedData
        {
            get
            {
                // Delete, any other action, or an Add with OldData already set all yield an empty
                // string.
                string results = "";
                if (Action == "Add" && string.IsNullOrEmpty(OldData))
                {
                    results = NewData;
                }
                else if (Action == "Update")
                {
                    Dictionary<string, string> oldParts = new Dictionary<string, string>();
                    Dictionary<string, string> newParts = new Dictionary<string, string>();
                    // Both strings are read as "key=value" pairs joined by ", ". A pair with no
                    // "=" or more than one is dropped, a repeated key makes Add throw, and null
                    // data throws here.
                    foreach (var s in OldData.Split(new[] { ", " }, StringSplitOptions.None))
                    {
                        var subParts = s.Split(new[] { "=" }, StringSplitOptions.None);
                        if (subParts.Length == 2)
                        {
                            oldParts.Add(subParts[0].Trim(), subParts[1].Trim());
                        }
                    }
                    foreach (var s in NewData.Split(new[] { ", " }, StringSplitOptions.None))
                    {
                        var subParts = s.Split(new[] { "=" }, StringSplitOptions.None);
                        if (subParts.Length == 2)
                        {
                            newParts.Add(subParts[0].Trim(), subParts[1].Trim());
                        }
                    }
                    foreach (KeyValuePair<string, string> newpart in newParts)
                    {
                        // Only keys present in NewData are compared, so a key removed by the
                        // update is never listed.
                        if (newpart.Key != "EntityType" && newpart.Key != "LastUpdated")
                        {
                            string oldvalue = "";
                            // A key missing from OldData leaves oldvalue null, which never equals
                            // a value and prints as empty.
                            oldParts.TryGetValue(newpart.Key, out oldvalue);
                            if (newpart.Value != oldvalue)
                            {
                                // Old "Name=A, Size=1" and new "Name=B, Size=1" give " => Name=A
                                // => B", which is trimmed below to "Name=A => B".
                                results = results + " => " + newpart.Key + "=" + oldvalue + " => " + newpart.Value;
                            }
                        }
                    }
                }


                // Gives the Add case the same separator, so "A=1, B=2" becomes "A=1 => B=2".
                results = results.Replace(", ", " => ");
                if (results.StartsWith(" => "))
                {
                    // 4 is the length of the leading " => " separator.
                    results = results.Substring(4);
                }

                return results;
            }
        }
        #endregion Public Properties

    }
}
