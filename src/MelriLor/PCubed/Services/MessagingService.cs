/*
 * Keeps the player's inbox. RefreshMessages asks the server for the list and, on success, replaces
 * the stored messages with those parsed from the reply. Each Message holds the service that parsed
 * it, so marking it read sends its guid through that service. The message's own flag is then
 * updated from the reply. All results arrive through callbacks run when the request completes.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    /// <summary>
    /// One inbox message: app messages go to every player, user messages to one player and are
    /// deleted once read. ExpiryTime is in epoch milliseconds.
    /// </summary>
    public class Message
    {
        public enum MessageType
        {
            App,
            Personal,
        }

        public string GUID { get; private set; }
        public MessageType Type { get; private set; }
        public bool IsRead { get; private set; }
        public bool IsUserMessage { get; private set; }
        public long ExpiryTime { get; private set; }
        public IDictionary<string, object> Data { get; private set; }

        private MessagingService m_service;

        /// <summary>
        /// Null when the guid or a known type is missing.
        /// </summary>
        public static Message CreateFromDataTree(IDictionary<string, object> dataTree, MessagingService service)
        {
            string guid, type;
            MessageType messageType;
            // Type is parsed case-insensitively, so "personal" gives Personal. A name that is no
            // member, such as "system", makes the result null. Enum.TryParse also accepts numeric
            // strings.
            if (!dataTree.TryGetTypedValue("guid", out guid) || !dataTree.TryGetTypedValue("type", out type) || !Enum.TryParse(type, true, out messageType))
            {
                return null;
            }

            Message message = new Message { GUID = guid, Type = messageType, m_service = service };
            // flag is reused for both booleans. Missing keys give an unread message that is not a
            // user message, with expiry 0 and an empty Data dictionary, so Data is never null.
            bool flag;
            long expiry;
            IDictionary<string, object> data;
            dataTree.TryGetTypedValue("read", false, out flag);
            message.IsRead = flag;
            dataTree.TryGetTypedValue("user_message", false, out flag);
            message.IsUserMessage = flag;
            dataTree.TryGetTypedValue("expiry", 0L, out expiry);
            message.ExpiryTime = expiry;
            dataTree.TryGetTypedValue("data", new Dictionary<string, object>(), out data);
            message.Data = data;
            return message;
        }

        public void MarkMessageRead(Action<bool> onDone)
        {
            m_service.MarkMessageRead(this, success =>
            {
                // OR-ing keeps a read message read: a failed request leaves IsRead as it was
                // rather than clearing it.
                IsRead |= success;
                if (onDone != null)
                {
                    onDone(success);
                }
            });
        }
    }

    /// <summary>
    /// The player's inbox on the server.
    /// </summary>
    public class MessagingService : OnlineService
    {
        private List<Message> m_messages = new List<Message>();

        public IEnumerable<Message> Messages { get { return m_messages; } }

        /// <summary>
        /// Downloads the inbox; the operation's Data (and onDone) tell whether it worked.
        /// </summary>
        public AsyncPCubedOperation<bool> RefreshMessages(Action<bool> onDone)
        {
            Request request = new Request("/messages/list", m_serviceManager.GetService<UserService>().CurrentUser);
            AsyncPCubedOperation<bool> operation = new AsyncPCubedOperation<bool>(request);
            request.SetCompleteCallback(r =>
            {
                IList<object> messageTrees = null;
                bool success = r.IsSuccessful && r.ResponseData.TryGetTypedValue("messages", out messageTrees);
                if (success)
                {
                    List<Message> messages = new List<Message>();
                    // Entries that are not objects, or that lack a guid or a known type, are
                    // dropped, so three entries with one bad one give two messages.
                    foreach (object messageTree in messageTrees)
                    {
                        Message message = messageTree is IDictionary<string, object> ? Message.CreateFromDataTree((IDictionary<string, object>)messageTree, this) : null;
                        if (message != null)
                        {
                            messages.Add(message);
                        }
                    }
                    // The list is swapped whole, and only on success, so a failed refresh or a
                    // reply without "messages" keeps the previous inbox.
                    m_messages = messages;
                }
                // The operation completes before onDone runs, so a coroutine waiting on it and the
                // callback see the same result.
                operation.Complete(success);
                if (onDone != null)
                {
                    onDone(success);
                }
            });
            m_requestManager.SendRequest(request);
            return operation;
        }

        /// <summary>
        /// onDone is called without a null check, so a caller must pass one;
        /// Message.MarkMessageRead always does.
        /// </summary>
        internal void MarkMessageRead(Message message, Action<bool> onDone)
        {
            Request request = new Request("/messages/read", m_serviceManager.GetService<UserService>().CurrentUser, r => onDone(r.IsSuccessful));
            request.SetArgument("guid", message.GUID);
            m_requestManager.SendRequest(request);
        }
    }
}
