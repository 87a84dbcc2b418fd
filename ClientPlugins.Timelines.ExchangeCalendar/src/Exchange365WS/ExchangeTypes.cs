/*
 * Defines the XML shapes XmlSerializer uses to write a FindItem calendar query and to read its
 * reply. A request carries a response shape, a CalendarView with a start, an end and an optional
 * entry limit, and the distinguished folders to search. The reply nests response messages. Each
 * message holds a root folder whose Items element carries CalendarItem elements with id, subject,
 * categories, times, all-day flag and location. The attributes fix which elements belong to the
 * messages namespace and which to the types namespace.
 */
using System;
using System.Xml.Serialization;

namespace Exchange365WS
{
    // The schema types of the FindItem operation, cut down to the members this part sends or
    // reads. The enums keep the schema's order.

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class ExchangeImpersonationType
    {
    }

    /// <summary>
    /// This type and the other memberless header types have no fields, so any instance serializes
    /// as an empty element.
    /// </summary>
    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class MailboxCultureType
    {
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class RequestServerVersion
    {
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class TimeZoneContextType
    {
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class ManagementRoleType
    {
    }

    /// <summary>
    /// XmlSerializer writes enum values by their member names, so renaming a member changes the XML
    /// that is sent or accepted.
    /// </summary>
    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public enum DateTimePrecisionType
    {
        Seconds,
        Milliseconds,
    }

    [XmlType(Namespace = ExchangeNamespaces.Messages)]
    public class FindItemType
    {
        [XmlElement(Namespace = ExchangeNamespaces.Messages)]
        public ItemResponseShapeType ItemShape;

        /// <summary>
        /// Item is typed as object, but its only mapping is CalendarViewType, written as a
        /// CalendarView element. Assigning any other type makes XmlSerializer throw when the
        /// request is written.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType), Namespace = ExchangeNamespaces.Messages)]
        public object Item;

        /// <summary>
        /// Written as a ParentFolderIds wrapper in the messages namespace that holds one
        /// DistinguishedFolderId element, in the types namespace, per array entry.
        /// </summary>
        [XmlArray(Namespace = ExchangeNamespaces.Messages)]
        [XmlArrayItem("DistinguishedFolderId", Namespace = ExchangeNamespaces.Types)]
        public DistinguishedFolderIdType[] ParentFolderIds;

        /// <summary>
        /// A non-nullable enum attribute with no Specified companion is always written, so a
        /// request that never sets it sends Shallow, the first member.
        /// </summary>
        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class ItemResponseShapeType
    {
        [XmlElement(Namespace = ExchangeNamespaces.Types)]
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties,
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
        SoftDeleted,
        Associated,
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class CalendarViewType
    {
        [XmlAttribute]
        public int MaxEntriesReturned;

        /// <summary>
        /// XmlSerializer writes MaxEntriesReturned only when this flag is true, and sets the flag
        /// when it reads the attribute. The flag itself never appears in the XML, so a limit of 0
        /// with the flag false means no limit is sent.
        /// </summary>
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;

        /// <summary>
        /// DateTime attributes are written in xs:dateTime form. A Utc value gets a trailing Z, a
        /// Local value gets its offset, and an Unspecified value gets no zone at all, so the Kind
        /// of StartDate and EndDate shapes what the server reads.
        /// </summary>
        [XmlAttribute]
        public DateTime StartDate;

        [XmlAttribute]
        public DateTime EndDate;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class DistinguishedFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public enum DistinguishedFolderIdNameType
    {
        /// <summary>
        /// The lower-case names are the schema's literal folder values, written unchanged.
        /// </summary>
        calendar,
        contacts,
        deleteditems,
        drafts,
        inbox,
        journal,
        notes,
        outbox,
        sentitems,
        tasks,
        msgfolderroot,
        publicfoldersroot,
        root,
        junkemail,
        searchfolders,
        voicemail,
    }

    [XmlType(Namespace = ExchangeNamespaces.Messages)]
    public class FindItemResponseType
    {
        [XmlElement(Namespace = ExchangeNamespaces.Messages)]
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = ExchangeNamespaces.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// Only FindItemResponseMessage elements are mapped, each read as
        /// FindItemResponseMessageType. Any other child element is skipped, so Items holds only
        /// those messages.
        /// </summary>
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType), Namespace = ExchangeNamespaces.Messages)]
        public ResponseMessageType[] Items;
    }

    [XmlType(Namespace = ExchangeNamespaces.Messages)]
    [XmlInclude(typeof(FindItemResponseMessageType))]
    public class ResponseMessageType
    {
        [XmlElement(Namespace = ExchangeNamespaces.Messages)]
        public string MessageText;

        [XmlElement(Namespace = ExchangeNamespaces.Messages)]
        public string ResponseCode;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error,
    }

    [XmlType(Namespace = ExchangeNamespaces.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        [XmlElement(Namespace = ExchangeNamespaces.Messages)]
        public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class FindItemParentType
    {
        /// <summary>
        /// Holds an ArrayOfRealItemsType when the root folder has an Items child and otherwise
        /// stays null. A reader therefore type-tests it before using it.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType), Namespace = ExchangeNamespaces.Types)]
        public object Item;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("CalendarItem", typeof(CalendarItemType), Namespace = ExchangeNamespaces.Types)]
        public CalendarItemType[] Items;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class CalendarItemType
    {
        public ItemIdType ItemId;

        public string Subject;

        /// <summary>
        /// Read from a Categories element that wraps String children. IsNullable false means null
        /// entries are not written with xsi:nil.
        /// </summary>
        [XmlArrayItem("String", IsNullable = false)]
        public string[] Categories;

        /// <summary>
        /// Start and End are non-nullable, so an item whose reply lacks them keeps
        /// DateTime.MinValue. IsAllDayEvent likewise stays false when absent.
        /// </summary>
        public DateTime Start;

        public DateTime End;

        public bool IsAllDayEvent;

        public string Location;
    }

    [XmlType(Namespace = ExchangeNamespaces.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id;
    }
}
