// The Exchange Web Services (EWS) SOAP client that the legacy calendar import calls: the FindItem operation with
// only the types and members that ExchangeCalendarService and the importer use, on the served System.ServiceModel.Http.
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS;

internal static class Ews
{
    public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
}

[ServiceContract(Namespace = Ews.Messages)]
[XmlSerializerFormat]
public interface ExchangeServicePortType
{
    [OperationContract(Action = Ews.Messages + "/FindItem", ReplyAction = "*")]
    FindItemResponse FindItem(FindItemRequest request);
}

public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
{
    public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
    {
    }

    public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
}

[MessageContract(IsWrapped = false)]
public class FindItemRequest
{
    public FindItemRequest()
    {
    }

    public FindItemRequest(ExchangeImpersonationType? exchangeImpersonation, SerializedSecurityContextType? serializedSecurityContext,
        MailboxCultureType? mailboxCulture, RequestServerVersion? requestVersion, DateTimePrecisionType dateTimePrecision,
        TimeZoneContextType? timeZoneContext, FindItemType findItem)
    {
        ExchangeImpersonation = exchangeImpersonation;
        SerializedSecurityContext = serializedSecurityContext;
        MailboxCulture = mailboxCulture;
        RequestVersion = requestVersion;
        DateTimePrecision = dateTimePrecision;
        TimeZoneContext = timeZoneContext;
        FindItem = findItem;
    }

    [MessageHeader(Namespace = Ews.Types)]
    public ExchangeImpersonationType? ExchangeImpersonation { get; set; }

    [MessageHeader(Namespace = Ews.Types)]
    public SerializedSecurityContextType? SerializedSecurityContext { get; set; }

    [MessageHeader(Namespace = Ews.Types)]
    public MailboxCultureType? MailboxCulture { get; set; }

    [MessageHeader(Name = "RequestServerVersion", Namespace = Ews.Types)]
    public RequestServerVersion? RequestVersion { get; set; }

    [MessageHeader(Namespace = Ews.Types)]
    public DateTimePrecisionType DateTimePrecision { get; set; }

    [MessageHeader(Namespace = Ews.Types)]
    public TimeZoneContextType? TimeZoneContext { get; set; }

    [MessageBodyMember(Namespace = Ews.Messages, Order = 0)]
    public FindItemType FindItem { get; set; } = new();
}

[MessageContract(IsWrapped = false)]
public class FindItemResponse
{
    [MessageBodyMember(Name = "FindItemResponse", Namespace = Ews.Messages, Order = 0)]
    public FindItemResponseType FindItemResponse1 { get; set; } = new();
}

// The SOAP headers that a request may carry; this client sends none of their contents.
[XmlType(Namespace = Ews.Types)] public class ExchangeImpersonationType { }
[XmlType(Namespace = Ews.Types)] public class SerializedSecurityContextType { }
[XmlType(Namespace = Ews.Types)] public class MailboxCultureType { }
[XmlType(Namespace = Ews.Types)] public class RequestServerVersion { }
[XmlType(Namespace = Ews.Types)] public class TimeZoneContextType { }

[XmlType(Namespace = Ews.Types)]
public enum DateTimePrecisionType { Seconds, Milliseconds }

[XmlType(Namespace = Ews.Types)]
public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }

[XmlType(Namespace = Ews.Types)]
public enum ItemQueryTraversalType { Shallow, SoftDeleted, Associated }

[XmlType(Namespace = Ews.Types)]
public enum DistinguishedFolderIdNameType { calendar }

[XmlType(Namespace = Ews.Types)]
public enum ResponseClassType { Success, Warning, Error }

[XmlType(Namespace = Ews.Messages)]
public class FindItemType
{
    [XmlElement(Order = 0)]
    public ItemResponseShapeType? ItemShape { get; set; }

    [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1)]
    public BasePagingType? Item { get; set; }

    [XmlArray(Order = 2)]
    [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ews.Types)]
    public BaseFolderIdType[] ParentFolderIds { get; set; } = [];

    [XmlAttribute]
    public ItemQueryTraversalType Traversal { get; set; }
}

[XmlType(Namespace = Ews.Types)]
public class ItemResponseShapeType
{
    public DefaultShapeNamesType BaseShape { get; set; }
}

[XmlType(Namespace = Ews.Types)]
[XmlInclude(typeof(CalendarViewType))]
public abstract class BasePagingType
{
    [XmlAttribute]
    public int MaxEntriesReturned { get; set; }

    [XmlIgnore]
    public bool MaxEntriesReturnedSpecified { get; set; }
}

[XmlType(Namespace = Ews.Types)]
public class CalendarViewType : BasePagingType
{
    [XmlAttribute]
    public DateTime StartDate { get; set; }

    [XmlAttribute]
    public DateTime EndDate { get; set; }
}

[XmlType(Namespace = Ews.Types)]
[XmlInclude(typeof(DistinguishedFolderIdType))]
public abstract class BaseFolderIdType
{
}

[XmlType(Namespace = Ews.Types)]
public class DistinguishedFolderIdType : BaseFolderIdType
{
    [XmlAttribute]
    public DistinguishedFolderIdNameType Id { get; set; }
}

[XmlType(Namespace = Ews.Messages)]
public class FindItemResponseType
{
    public ArrayOfResponseMessagesType ResponseMessages { get; set; } = new();
}

[XmlType(Namespace = Ews.Messages)]
public class ArrayOfResponseMessagesType
{
    [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
    public ResponseMessageType[] Items { get; set; } = [];
}

[XmlType(Namespace = Ews.Messages)]
[XmlInclude(typeof(FindItemResponseMessageType))]
public class ResponseMessageType
{
    public string? MessageText { get; set; }

    public string? ResponseCode { get; set; }

    [XmlAttribute]
    public ResponseClassType ResponseClass { get; set; }
}

[XmlType(Namespace = Ews.Messages)]
public class FindItemResponseMessageType : ResponseMessageType
{
    public FindItemParentType RootFolder { get; set; } = new();
}

[XmlType(Namespace = Ews.Messages)]
public class FindItemParentType
{
    [XmlElement("Items", typeof(ArrayOfRealItemsType), Namespace = Ews.Types)]
    public object? Item { get; set; }
}

[XmlType(Namespace = Ews.Types)]
public class ArrayOfRealItemsType
{
    [XmlElement("CalendarItem", typeof(CalendarItemType))]
    public ItemType[]? Items { get; set; }
}

[XmlType(Namespace = Ews.Types)]
[XmlInclude(typeof(CalendarItemType))]
public class ItemType
{
    public ItemIdType ItemId { get; set; } = new();

    public string? Subject { get; set; }

    [XmlArrayItem("String")]
    public string[]? Categories { get; set; }
}

[XmlType(Namespace = Ews.Types)]
public class ItemIdType
{
    [XmlAttribute]
    public string Id { get; set; } = "";
}

[XmlType(Namespace = Ews.Types)]
public class CalendarItemType : ItemType
{
    public DateTime Start { get; set; }

    public DateTime End { get; set; }

    public bool IsAllDayEvent { get; set; }

    public string? Location { get; set; }
}
