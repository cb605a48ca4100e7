/*
 * Holds fixed placeholder prompts used as default text for entity descriptions, mapping-document
 * sections and rule details. Each text is wrapped in square brackets and carries a worked example
 * of what to write. Each is exposed only through a read-only static property.
 */
namespace TalteLio.Services.Helpers
{
    public static class DefaultText
    {
        #region Fields
        /// <summary>
        /// The \n escapes put the example and the closing note on their own lines.
        /// </summary>
        private const string _entitiesEntityDescription = "[Enter a brief description of the entity here; its main purpose, where it resides, and guidance on its future use.\nFor example, 'CustomerMaster defines the Customer table in the Corporate Customer database, and is used and maintained as the Gold-Copy of all customer data within the organisation.\nAny applications that receive updated customer data are responsible for publishing this to CustomerMaster via the interface described here'.]";
        private const string _mappingDocumentDescription = "[Provide a high-level overview of the workflow described by the mapping document, to set the context for the required interface mapping documents. For example, 'The new Customer Billing system writes billing confirmation messages as described in CustomerBillingConfirmation.xsd to the CompletedOrder topic on succesful processing. The CustomerMaster database subscribed to messages arriving on this topic, to keep-informed of changes to customer's billing addresses, and updates its copy of customer address details accordingly. Other subscribers incude...']";
        /// <summary>
        /// The precondition and postcondition prompts share their wording and differ only in
        /// whether the criteria hold before or after the interface runs.
        /// </summary>
        private const string _mappingDocumentPrecondition = "[Specify any specific functional or non-functional critera that must be met for the interface to be invoked. For example, for processing an order dispatch message this could be that all items in the order are in-stock, or that the message sender is authorised for the specific function.]";
        private const string _mappingDocumentPostcondition = "[Specify any specific functional or non-functional critera that must be met following execution of the interface. For example, processing of financial transaction records in a batch file may require verification that  the sum of amounts received for all records matches that given in the file trailer.]";
        private const string _mappingDocumentFilter = "[Specify any filtering rules that may need to be applied for calls against the interface. For example where an interface is an XML message input queue for processing bill payments, filter messages that with amount=0.00.]";
        private const string _ruleDetails = "[Specify exact details of rule, including field enrichments/translations that may be required. For example, 'if the value in the source attribute is '1' then copy 'A' to the destination attribute.]";
        #endregion
        #region Properties
        /// <summary>
        /// Callers go through properties, not the constants. An edited text therefore reaches them
        /// when this assembly alone is rebuilt, since a const value is copied into any code that
        /// reads it directly.
        /// </summary>
        public static string EntitiesEntityDescription
        {
            get { return _entitiesEntityDescription; }
        }
        public static string MappingDocumentDescription
        {
            get { return _mappingDocumentDescription; }
        }
        public static string MappingDocumentPrecondition
        {
            get { return _mappingDocumentPrecondition; }
        }
        public static string MappingDocumentPostcondition
        {
            get { return _mappingDocumentPostcondition; }
        }
        public static string MappingDocumentFilter
        {
            get { return _mappingDocumentFilter; }
        }
        public static string RuleDetails
        {
            get { return _ruleDetails; }
        }
        #endregion
    }
}
