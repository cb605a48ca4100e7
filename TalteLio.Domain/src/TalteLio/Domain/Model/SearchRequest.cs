using System;

namespace TalteLio.Domain.Model
{
    /// <summary>
    /// Search request options
    /// </summary>
    public class SearchRequest
    {
        #region Public Properties

        /// <summary>
        /// Query search text
        /// </summary>
        public string SearchQuery;

        /// <summary>
        /// Context ID
        /// </summary>
        public Guid? ContextId;

        /// <summary>
        /// These are public fields. Each flag is false until set, so a new request has none of
        /// these options turned on.
        /// </summary>
        public bool DoMatchWholeWordOnly;
        public bool DoMatchCase;
        public bool DoSearchAllProperties;
        public bool DoIncludeEntities;
        public bool DoIncludeAttributes;
        public bool DoIncludeRules;
        public bool DoIncludeRequirements;
        public bool DoIncludeMappingDocuments;


        #endregion Public Properties
    }
}
