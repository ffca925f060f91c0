/*
 * Polls the messaging service for inbox messages after login and on app resume, and grants the
 * currency carried by messages whose SubType is CurrencyReward. PollInbox walks unread messages,
 * skips app messages already recorded locally, and runs HandleCurrencyRewardMessage on one message
 * at a time, each waiting for DCInboxPopup to close before granting. Read app messages are stored
 * in key-value storage as "GUID,ExpiryTime" strings. HasAppMessageHasBeenRead checks that list,
 * MarkAppMessageRead appends to it, and PurgeOutOfDateReadAppMessages trims it once server time is
 * reliable. Start must finish resolving services before login or resume can trigger polling.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using MelriLor.Store;
using MelriLor.Core.Storage;

/// <summary>
/// StoreMessaging is fetched in Start as m_saleMessageHandler, and its automatic refreshing is
/// turned off there.
/// </summary>
[RequireComponent(typeof(StoreMessaging))]
public class DCInboxHandler : MonoBehaviour
{
	/// <summary>
	/// Number of days a read app message's record is kept past that message's expiry time before
	/// PurgeOutOfDateReadAppMessages removes it.
	/// </summary>
	[SerializeField] int m_daysToRetainAppMessageHistory = 1;

	/// <summary>
	/// The same key is read and written by the purge, lookup and mark-read methods, so all three
	/// must agree on the "GUID,ExpiryTime" entry format.
	/// </summary>
	const string c_appMessagesStorageKey = "DCI_AppMsgs";
	
	/// <summary>
	/// Values match the integer "SubType" field in message data, and MaxType is only an upper bound
	/// for the range check in PollInbox.
	/// </summary>
	public enum MessageSubtype
	{
		CurrencyReward = 0, // Rewards soft and premium currency
		MaxType,
	}
	
	#region Private Variables
	UserService 	m_userService;
	MessagingService m_messagingService;
	StoreMessaging m_saleMessageHandler;
	/// <summary>
	/// Stays true for the whole of a PollInbox run, including its waits, so a login trigger and a
	/// resume trigger cannot start overlapping polls.
	/// </summary>
	bool m_isQuerying = false;
	#endregion
	
	#region Properties
	public DCInboxPopup InboxPopup{ get; private set; }
	#endregion
	
	#region Monobehaviour Functions
	// Use this for initialization
	IEnumerator Start()
	{
        yield return new WaitUntil(() => { return CoreObjectManager.ServiceManager != null && 
                                                  CoreObjectManager.ServiceManager.GetService<UserService>() != null; });

		m_userService = CoreObjectManager.ServiceManager.GetService<UserService>();
		m_messagingService = CoreObjectManager.ServiceManager.GetService<MessagingService>();
		m_saleMessageHandler = GetComponent<StoreMessaging>();
		// With StoreMessaging's own refreshing off, store messages are processed only after this
		// handler's refresh succeeds in PollInbox.
		m_saleMessageHandler.RefreshMessagesOnLogin = false;
		m_saleMessageHandler.RefreshMessagesOnResume = false;

		// Subscribed only after the service fields are set, because OnLoginChanged starts
		// PollInbox, which uses m_messagingService.
		m_userService.LoginChanged += OnLoginChanged;

        StartCoroutine(PurgeOutOfDateReadAppMessages());
    }
	
	void OnLoginChanged(User user)
	{
		if(user != null)
		{
			// A null user, such as after logout, starts no poll.
			StartCoroutine(PollInbox());
		}
	}
	
	void OnApplicationPause(bool paused)
	{
		// Check for new messages on app resume
		if(!paused && m_userService.IsCurrentUserAuthenticated)
		{
			StartCoroutine(PollInbox());
		}
	}
	#endregion
	
	#region Private Interface
	IEnumerator PollInbox()
	{
		// A second trigger during a running poll returns at once and is not queued.
		if(m_isQuerying)
			yield break;
		
		m_isQuerying = true;

        //  Wait until game services are ready before checking for messages
        yield return new WaitUntil(() => { return ClickerGameController.Instance != null && 
                                                  InvestorManager.Instance != null; });

		AsyncPCubedOperation<bool> refreshOp = m_messagingService.RefreshMessages(null);
		yield return StartCoroutine(refreshOp.Wait());
			
		// If the refresh fails, no message is handled and the guard is cleared at the end.
		if(refreshOp.Data)
		{
			// Refresh information about messages from the Store
			m_saleMessageHandler.ProcessStoreMessages();
		
			foreach(Message message in m_messagingService.Messages)
			{
				if(!message.IsRead)
				{
					// App messages have GUID stored locally so that they are only read once per message
					// (User messages will be automatically deleted when read) 
					if(message.IsUserMessage || !HasAppMessageHasBeenRead(message))
					{
						if(message.Type == Message.MessageType.App || message.Type == Message.MessageType.Personal)
						{
							// App message are only relevant by subtype
							int messageSubType;
							if(Helpers.TryGetTypedValue(message.Data, "SubType", out messageSubType))
							{
								// With MaxType equal to 1, only SubType 0 passes, so for example a
								// SubType of 3 or -1 is skipped silently.
								if(messageSubType >= 0 && messageSubType < (int)MessageSubtype.MaxType)
								{
									MessageSubtype definedSubType = (MessageSubtype)messageSubType;
									switch(definedSubType)
                                    {
										case MessageSubtype.CurrencyReward:
										{
											// Waiting here shows reward popups one at a time and
											// resumes the loop only after the previous grant is
											// saved.
											yield return StartCoroutine(HandleCurrencyRewardMessage(message));
											break;
										}
										default:
										{
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		// Reached after both successful and failed refreshes, so later triggers can poll again.
		m_isQuerying = false;
	}
	
	IEnumerator HandleCurrencyRewardMessage(Message message)
	{
		string title = string.Empty;
		string body = string.Empty;
		double mutants = 0;
		int premiumCurrency = 0;
		double softCurrency = 0;
		
		// A missing title or text is left empty, and the popup then shows its default text.
		Helpers.TryGetTypedValue(message.Data, "title", string.Empty, out title);
		Helpers.TryGetTypedValue(message.Data, "text", string.Empty, out body);
		string mutantsString = string.Empty;
		Helpers.TryGetTypedValue(message.Data, "Mutants", "0.0", out mutantsString);
		Helpers.TryGetTypedValue(message.Data, "PC", 0, out premiumCurrency);
		string softCurrencyString = string.Empty;
		Helpers.TryGetTypedValue(message.Data, "SC", "0.0", out softCurrencyString);
		
		// Mutants and soft currency arrive as strings, so an unparsable value such as "abc"
		// becomes 0.
		if (!double.TryParse(mutantsString, out mutants))
			mutants = 0;
		
		if (!double.TryParse(softCurrencyString, out softCurrency))
			softCurrency = 0;
		
		
		
		// A message with no positive amount is neither granted nor marked read, so it is examined
		// again on every poll.
		if (mutants > 0 || premiumCurrency > 0 || softCurrency > 0)
		{
			if(InboxPopup == null)
			{
				// The popup is found lazily in the scene and cached in InboxPopup.
				InboxPopup = FindObjectOfType<DCInboxPopup>();
			}
			
			if(InboxPopup != null)
			{
				// Blocks until the player closes the popup. If no popup exists, the rewards are
				// still granted, just without being shown.
				yield return StartCoroutine(InboxPopup.ShowModalPopup(title, body, softCurrency, premiumCurrency, mutants));
			}
			
			ClickerGameController.Instance.AddCash(softCurrency, false);
			ClickerGameController.Instance.AddGold(premiumCurrency);
			ClickerAnalytics.Instance.ReportCurrencyGained(premiumCurrency,"INBOX","Gold");
			
			InvestorManager.Instance.AddSharesBonus(mutants);
			ClickerAnalytics.Instance.ReportCurrencyGained(mutants,"INBOX","Mutants");
			
			// The game data is saved and storage is force-saved before the message is marked read.
			ClickerGameController.Instance.SaveableActions++;
			ClickerGameController.Instance.SaveData(false);
			
			KeyValueStorage.TempForceSave();
			
			// Delete messages that are only for the current user
			message.MarkMessageRead(null);
			
			// App messages are not removed when read, so their GUIDs are also recorded locally.
			// That record is what PollInbox checks.
			if (!message.IsUserMessage)
			{
				MarkAppMessageRead(message);
			}
		}
	}
    IEnumerator PurgeOutOfDateReadAppMessages()
    {
        //  Wait until the server connection is ready
        yield return new WaitUntil(() => { return CoreObjectManager.ServerConnection != null && CoreObjectManager.ServerConnection.IsReady; });

        //  Sync server time 
        TimeService ts = CoreObjectManager.ServiceManager.GetService<TimeService>();
        ts.Synchronise(false);
        // Waits for reliable server time so that expiry comparisons do not depend on the device
        // clock.
        yield return new WaitUntil(() => { return ts.ServerTimeReliability == TimeService.Reliability.TimeReliable; });

        //  Loop through app messages
        ListValue existingAppMessages;
        if (KeyValueStorage.TryGetKeyValue(c_appMessagesStorageKey, out existingAppMessages))
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not yet been
            // visited.
            for (int i = existingAppMessages.Count - 1; i >= 0; --i)
            {
                // Removal is the default, so entries without a parsable second field are dropped.
                bool destroy = true;
                string messageString = existingAppMessages[i].ToString();
                if (messageString != null)
                {
                    string[] strings = messageString.Split(',');
                    long epochTime = 0L;
                    if (strings.Length > 1 &&
                        long.TryParse(strings[1], out epochTime))
                    {
                        // Convert retrieved epoch time to UTC 
                        System.DateTime messageExpiry = Helpers.EpochTimeToUTCTime(epochTime / 1000);
                        // The stored expiry is divided by 1000 before conversion. The entry is
                        // kept while expiry plus the retention days is later than server time. For
                        // example, with 1 day retained, a message that expired at 10:00 is kept
                        // until 10:00 the next day.
                        if (messageExpiry + new System.TimeSpan(m_daysToRetainAppMessageHistory, 0, 0, 0)
                            > ts.ComputedCurrentServerTime)
                        {
                            //  Do not destroy if message hasnt expired
                            destroy = false;
                        }
                    }
                }
                if (destroy)
                {
                    existingAppMessages.RemoveAt(i);
                }
            }

            //  Flush any changes
            KeyValueStorage.SetList(c_appMessagesStorageKey, existingAppMessages);
            // SetList replaces the stored list with the trimmed one, and Flush persists it.
            KeyValueStorage.Flush();
        }
    }
    #endregion

    #region Unique message ID storage 
    bool HasAppMessageHasBeenRead(Message message)
	{
		ListValue appMessagesList;
		if(KeyValueStorage.TryGetKeyValue(c_appMessagesStorageKey, out appMessagesList))
		{
			foreach(Value appMessage in appMessagesList)
			{
				string messageString = appMessage.ToString();
				if (messageString != null)
				{
					string[] strings = messageString.Split(',');
					// Only the first comma-separated field, the GUID, is compared. The expiry part
					// is used only by the purge.
					if (strings.Length > 0 && strings[0] == message.GUID)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	
	void MarkAppMessageRead(Message message)
	{
		ListValue appMessagesList;
		if(KeyValueStorage.TryGetKeyValue(c_appMessagesStorageKey, out appMessagesList))
		{
			// Append to existing list
			appMessagesList.Add(string.Format("{0},{1}", message.GUID, message.ExpiryTime));
			// The entry is written as "GUID,ExpiryTime", the layout that the lookup and the purge
			// split on commas.
			KeyValueStorage.SetList(c_appMessagesStorageKey, appMessagesList);
		}
		else
		{
			// Create new list
			KeyValueStorage.SetList(c_appMessagesStorageKey, new Value[]{string.Format("{0},{1}", message.GUID, message.ExpiryTime)});
		}
		// Flushed immediately so that the read record persists even if the app is closed before
		// another save.
		KeyValueStorage.Flush();
	}
	#endregion
}
