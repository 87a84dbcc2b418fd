/*
 * Declares the WCF contract and client for the Exchange FindItem SOAP operation. A caller fills a
 * FindItemRequest, whose six header fields become SOAP headers and whose FindItem field becomes
 * the body. ExchangeServicePortTypeClient sends it over the binding and endpoint it was given and
 * returns the deserialized FindItemResponse. Both message classes are unwrapped, and
 * ExchangeNamespaces supplies the two schema namespaces used here and by the schema types.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Exchange365WS
{
    /// <summary>
    /// The Exchange web service's SOAP port, cut down to the one operation this part calls.
    /// </summary>
    [ServiceContract(Namespace = ExchangeNamespaces.Messages)]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// The Action URI must be the one the service expects for FindItem, and ReplyAction "*"
        /// accepts a reply with any action. XmlSerializerFormat makes WCF serialize these messages
        /// with XmlSerializer, so the Xml attributes on the schema types decide the wire shape.
        /// </summary>
        [OperationContract(Action = "http://schemas.microsoft.com/exchange/services/2006/messages/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        /// <summary>
        /// The binding and address come only from the caller, so no endpoint is read from
        /// configuration.
        /// </summary>
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public FindItemResponse FindItem(FindItemRequest request)
        {
            // A SOAP fault or a transport failure surfaces as an exception from this call, not as
            // a field of the returned response.
            return Channel.FindItem(request);
        }
    }

    /// <summary>
    /// The FindItem request: the optional SOAP headers of the operation, then the request body.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = ExchangeNamespaces.Types)]
        public ExchangeImpersonationType ExchangeImpersonation;

        [MessageHeader(Namespace = ExchangeNamespaces.Types)]
        public MailboxCultureType MailboxCulture;

        [MessageHeader(Namespace = ExchangeNamespaces.Types)]
        public RequestServerVersion RequestServerVersion;

        [MessageHeader(Namespace = ExchangeNamespaces.Types)]
        public TimeZoneContextType TimeZoneContext;

        [MessageHeader(Namespace = ExchangeNamespaces.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = ExchangeNamespaces.Types)]
        public ManagementRoleType ManagementRole;

        /// <summary>
        /// Because IsWrapped is false there is no wrapper element. This FindItem element therefore
        /// sits directly in the SOAP body, while the six fields above travel as headers in the
        /// types namespace.
        /// </summary>
        [MessageBodyMember(Namespace = ExchangeNamespaces.Messages, Order = 0)]
        public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(
            ExchangeImpersonationType exchangeImpersonation,
            MailboxCultureType mailboxCulture,
            RequestServerVersion requestServerVersion,
            TimeZoneContextType timeZoneContext,
            DateTimePrecisionType dateTimePrecision,
            ManagementRoleType managementRole,
            FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        /// <summary>
        /// Name maps the body's FindItemResponse element onto this field, because a C# member
        /// cannot have the same name as its class.
        /// </summary>
        [MessageBodyMember(Name = "FindItemResponse", Namespace = ExchangeNamespaces.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1;
    }

    public static class ExchangeNamespaces
    {
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    }
}
