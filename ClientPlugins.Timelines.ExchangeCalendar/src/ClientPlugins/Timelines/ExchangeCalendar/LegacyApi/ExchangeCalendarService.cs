/*
 * Fetches calendar items for a date range from an Exchange Web Services endpoint over SOAP.
 * GetCalendarItems builds a BasicHttpBinding and a client that carries the caller's user name and
 * password, and wraps the range in a CalendarViewType. It then passes both to FindCalendarItems,
 * which sends a single FindItem request and unpacks the first response message. The service
 * address, the error format, and every enum value and count are looked up from ResourceStrings and
 * ConstantPool each time the method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi {
    using Exchange365WS;

    public class ExchangeCalendarService {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to) {
            Uri serviceUri = new Uri(ResourceStrings.Lookup(10692));

            BasicHttpBinding binding = new BasicHttpBinding();
            // The security mode and credential type come from the constant table, so the binding's
            // behaviour depends on those stored values.
            binding.Security.Mode = (BasicHttpSecurityMode)ConstantPool.GetInt(2);
            binding.Security.Transport.ClientCredentialType = (HttpClientCredentialType)ConstantPool.GetInt(2);

            EndpointAddress endpoint = new EndpointAddress(serviceUri);
            ExchangeServicePortTypeClient client = new ExchangeServicePortTypeClient(binding, endpoint);
            // Credentials must be set before FindItem runs, because FindItem is the first request
            // this client sends.
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            CalendarViewType view = new CalendarViewType {
                StartDate = from,
                EndDate = to
            };
            // MaxEntriesReturned is only serialized when MaxEntriesReturnedSpecified is true, and
            // that flag is set from a nonzero table entry on the next line.
            view.MaxEntriesReturned = ConstantPool.GetInt(16);
            view.MaxEntriesReturnedSpecified = ConstantPool.GetInt(2) != 0;

            return FindCalendarItems(client, view);
        }

        private static IEnumerable<CalendarItemType> FindCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType view) {
            FindItemType request = new FindItemType();
            request.ItemShape = new ItemResponseShapeType {
                BaseShape = (DefaultShapeNamesType)ConstantPool.GetInt(8)
            };
            request.Traversal = (ItemQueryTraversalType)ConstantPool.GetInt(3);

            // The array length and the slot that gets filled come from separate table entries, and
            // any slot left unset stays null.
            DistinguishedFolderIdType[] folders = new DistinguishedFolderIdType[ConstantPool.GetInt(2)];
            folders[ConstantPool.GetInt(3)] = new DistinguishedFolderIdType {
                Id = (DistinguishedFolderIdNameType)ConstantPool.GetInt(3)
            };
            request.ParentFolderIds = folders;
            request.Item = view;

            // Only the precision value and the request body are supplied, and the other four
            // header arguments are null.
            FindItemResponse response = client.FindItem(new FindItemRequest(
                null, null, null, null, (DateTimePrecisionType)ConstantPool.GetInt(3), null, request));

            // Only this one response message is checked, and any class other than Success throws
            // an Exception that holds its response code and text.
            ResponseMessageType message = response.FindItemResponse1.ResponseMessages.Items[ConstantPool.GetInt(3)];
            if (message.ResponseClass != ResponseClassType.Success) {
                throw new Exception(string.Format(ResourceStrings.Lookup(10622), message.ResponseCode, message.MessageText));
            }

            // The casts expect a FindItemResponseMessageType whose RootFolder holds an
            // ArrayOfRealItemsType, and any other shape throws InvalidCastException.
            ArrayOfRealItemsType found = (ArrayOfRealItemsType)((FindItemResponseMessageType)message).RootFolder.Item;
            if (found.Items == null) {
                // When nothing is found, an array sized from the table is returned instead of
                // null, so callers can enumerate without a null check.
                return new CalendarItemType[ConstantPool.GetInt(3)];
            }

            // Cast is lazy, so an item that is not a CalendarItemType throws only when the caller
            // enumerates it.
            return found.Items.Cast<CalendarItemType>();
        }
    }
}
