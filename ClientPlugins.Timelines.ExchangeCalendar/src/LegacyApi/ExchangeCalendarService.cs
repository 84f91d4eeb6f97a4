/*
 * Fetches calendar items in a date range from the Exchange Web Services endpoint through a SOAP
 * client that uses basic credentials. GetCalendarItems builds the HTTPS binding, the endpoint and
 * a calendar view capped at 1000 entries. It then passes them to ItemsGet, which sends one shallow
 * FindItem request against the calendar folder and casts the returned items. The client is aborted
 * once the call returns or throws.
 */
using Exchange365WS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var basicHttpBinding = new System.ServiceModel.BasicHttpBinding();
            // Transport mode sends the basic username and password over HTTPS.
            basicHttpBinding.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
            basicHttpBinding.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Basic;

            var endpointAddress = new System.ServiceModel.EndpointAddress(new Uri("https://outlook.office365.com/EWS/Exchange.asmx"));

            var exchangeServiceClient = new ExchangeServicePortTypeClient(basicHttpBinding, endpointAddress);
            exchangeServiceClient.ClientCredentials.UserName.UserName = username;
            exchangeServiceClient.ClientCredentials.UserName.Password = password;

            var calendarView = new CalendarViewType
            {
                StartDate = @from,
                EndDate = to,
                MaxEntriesReturned = 1000,
                MaxEntriesReturnedSpecified = true,
            };

            try
            {
                return ItemsGet(exchangeServiceClient, calendarView);
            }
            finally
            {
                // Runs on both success and failure. The items are already in memory from the
                // reply, so the lazy Cast still works after Abort.
                exchangeServiceClient.Abort();
            }
        }

        private static IEnumerable<CalendarItemType> ItemsGet(ExchangeServicePortTypeClient exchangeServiceClient, CalendarViewType calendarView)
        {
            var findItemType = new FindItemType();
            findItemType.ParentFolderIds = new BaseFolderIdType[] { new DistinguishedFolderIdType() };
            findItemType.ItemShape = new ItemResponseShapeType
            {
                BaseShape = DefaultShapeNamesType.IdOnly
            };
            findItemType.Traversal = ItemQueryTraversalType.Shallow;

            ((DistinguishedFolderIdType)findItemType.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;
            findItemType.Item = calendarView;

            var findItemRequest = new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemType);
            var findItemReply = exchangeServiceClient.FindItem(findItemRequest);

            // Only the first response message is checked; any non-success class throws with the
            // server's code and text.
            if (findItemReply.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception($"Failed finding item with reponse: {findItemReply.FindItemResponse1.ResponseMessages.Items[0].ResponseCode}, message {findItemReply.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
            }

            var findItemResponse = (FindItemResponseMessageType)findItemReply.FindItemResponse1.ResponseMessages.Items[0];

            var rootFolderItems = (ArrayOfRealItemsType)findItemResponse.RootFolder.Item;

            // When the range holds no items, Items is null and an empty sequence is returned.
            if (rootFolderItems.Items is null) return Array.Empty<CalendarItemType>();

            return rootFolderItems.Items.Cast<CalendarItemType>();
        }
    }
}
