/*
 * Wraps the profile-store server events in GameSparks LogEventRequest calls, all using a 10-second
 * maximum response time. Status carries the shared state. Apart from RestoreProfileAndShutDown,
 * each method returns early if Processing is already set, sets it, and then, inside the response
 * callback, writes Message, sets Result to Success only on the good path, and clears Processing.
 * No method here sets Result back to Fail; only Reset does. Results go into caller-supplied lists
 * or objects, and callers read them after the request completes.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProfileStoreUtils
{
	/// <summary>
	/// Shared between one kind of request and the UI that polls it.
	/// </summary>
	public class Status
	{
		public bool Processing;
		/// <summary>
		/// Reset replaces the initial value. SaveTransferDetails reads playerId and displayName
		/// from it, so the caller must fill it before that call.
		/// </summary>
		public GSData Data = new GSData();
		public enum eResult
		{
			Success = 0,
			Fail,
		}

		/// <summary>
		/// Starts as Fail. The request methods only ever move it to Success.
		/// </summary>
		public eResult Result = eResult.Fail;
		public string Message = string.Empty;

		public Status()
		{
			Reset();
		}

		/// <summary>
		/// Puts the status back to its idle, failed, empty-message state and replaces Data with a
		/// fresh GSRequestData.
		/// </summary>
		public void Reset()
		{
			Result = eResult.Fail;
			Data = new GSRequestData();
			Message = string.Empty;
			Processing = false;
		}
	}

	/// <summary>
	/// Holds one transfer entry, filled from the "id", "name" and "stack" fields of the server
	/// list.
	/// </summary>
	public class TransferData
	{
		public string ProfileID = string.Empty;
		public string ProfileName = string.Empty;
		public string StackName = string.Empty;
	}

	public static class ProfileStoreUtilities
	{
		/// <summary>
		/// Registers a transfer of the player in status.Data to the given build stage, sending the
		/// stage's enum name as "stack".
		/// </summary>
		public static IEnumerator SaveTransferDetails(eGSBuildStage buildStage, Status status)
		{
			if (status.Processing)
				yield break;
			status.Processing = true;

			// Without a playerId no request is sent, and an error message is left in status.
			string playerId = status.Data.GetString("playerId");
			if (string.IsNullOrEmpty(playerId))
			{
				status.Message = "SaveTransferDetails: Could not extract \"playerId\" from server response";
				Debug.LogError("SaveTransferDetails: Could not extract \"playerId\" from server response");
				yield break;
			}

			string displayName = status.Data.GetString("displayName");
			if (string.IsNullOrEmpty(displayName))
			{
				Debug.LogError("displayName is not valid");
				yield break;
			}

			yield return new LogEventRequest()
				.SetEventKey("ProfileStoreSaveTransfer")
				.SetEventAttribute("id", playerId)
				.SetEventAttribute("name", displayName)
				.SetEventAttribute("stack", buildStage.ToString())
				.SetMaxResponseTimeInSeconds(10)
				.AwaitResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						// For this event, empty ScriptData means the save succeeded. The named
						// keys mark known rejections, which keep Result unchanged.
						if (response.ScriptData == null)
						{
							status.Message = string.Format("Transfer entry {0}:{1} saved!", displayName, buildStage.ToString());
							status.Result = Status.eResult.Success;
						}
						else if (response.ScriptData.ContainsKey("transferAlreadyExists"))
						{
							status.Message = string.Format("Transfer entry {0}:{1} already exists!", displayName, buildStage.ToString());
						}
						else if (response.ScriptData.ContainsKey("transferToSelf"))
						{
							status.Message = "Cannot transfer to yourself!";
						}
						else
						{
							status.Message = string.Format("SaveTransferDetails: ERROR {0}", response.JSONString);
						}
					}
					else
					{
						status.Message = string.Format("SaveTransferDetails: ERROR {0}", response.Errors.JSON);
					}

					status.Processing = false;
				});
		}

		public static IEnumerator GetTransferListFromServer(List<TransferData> Transfers, Status status)
		{
			if (status.Processing)
				yield break;
			status.Processing = true;

			// The list is cleared before the request, so afterwards it holds only entries from
			// this response.
			Transfers.Clear();

			yield return new LogEventRequest()
				.SetEventKey("ProfileStoreGetTransferList")
				.SetMaxResponseTimeInSeconds(10)
				.AwaitResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						if (response.ScriptData == null)
						{
							status.Message = "GetTransferListFromServer: Failed to retrieve transfer entries from the server";
						}
						else
						{
							bool transfersFound = ExtractTransfersFromResponse(response.ScriptData, Transfers);
							if (transfersFound)
							{
								// Picks the plural ending from the count: 1 gives "entry" and 3
								// gives "entries".
								status.Message = string.Format("Retrieved {0} transfer entr{1} from the server!", Transfers.Count, Transfers.Count <= 1 ? "y" : "ies");
								status.Result = Status.eResult.Success;
							}
							else
							{
								status.Message = "There are no transfer entries on the server!";
							}
						}
					}
					else
					{
						status.Message = string.Format("GetTransferListFromServer: ERROR {0}", response.Errors.JSON);
					}

					status.Processing = false;
				});
		}

		/// <summary>
		/// Sends a restore of the named profile. It is not a coroutine, and nothing waits on it.
		/// </summary>
		public static void RestoreProfileAndShutDown(ProfileData profile, Status status)
		{
			if (status.Processing)
				return;

			status.Processing = true;

			new LogEventRequest()
				.SetEventKey("ProfileStoreRestore")
				.SetEventAttribute("name", profile.Path + profile.Name)
				.SetMaxResponseTimeInSeconds(10)
				.LogResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						// On success Processing is deliberately left set, because the client
						// disconnects and then hands Application.Quit to DeferredAction with a 1.0
						// delay.
						NetworkManager.Disconnect();
						DeferredAction.Invoke(1.0f, new Action(() => { Application.Quit(); }));
					}
					else
					{
						status.Message = string.Format("RestoreProfileAndShutDown: ERROR {0}", response.Errors.JSON);
						status.Processing = false;
					}
				});
		}

		/// <summary>
		/// Copies one stored profile into masterEntry. The "master" entry supplies id, name and
		/// description, and four other ScriptData entries are kept as raw JSON strings.
		/// </summary>
		public static IEnumerator GetProfileFromServer(ProfileData profile, MasterEntry masterEntry, Status status)
		{
			if (status.Processing)
				yield break;
			status.Processing = true;

			// Captured by the callback and set by any missing key. Result becomes Success only
			// when all five keys are present.
			bool error = false;
			yield return new LogEventRequest()
				.SetEventKey("ProfileStoreGetOne")
				.SetEventAttribute("name", profile.Path + profile.Name)
				.SetMaxResponseTimeInSeconds(10)
				.AwaitResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						GSData data;

						if (response.ScriptData.ContainsKey("master"))
						{
							data = response.ScriptData.GetGSData("master");
							masterEntry.ProfileID = data.GetString("playerId");
							masterEntry.ProfileName = data.GetString("profileName");
							masterEntry.ProfileDescription = data.GetString("profileDescription");
						}
						else
						{
							// Each missing key overwrites Message, so after several failures only
							// the last missing key is reported.
							status.Message = string.Format("GetProfileFromServer: Missing \"master\" data from ProfileStoreGetOne response");
							Debug.LogError(Topic.Console, "Missing \"master\" data from ProfileStoreGetOne response");
							error = true;
						}

						if (response.ScriptData.ContainsKey("gsPlayer"))
						{
							data = response.ScriptData.GetGSData("gsPlayer");
							masterEntry.GSPlayerData = data.JSON;
						}
						else
						{
							status.Message = string.Format("GetProfileFromServer: Missing \"gsPlayer\" data from ProfileStoreGetOne response");
							Debug.LogError(Topic.Console, "Missing \"gsPlayer\" data from ProfileStoreGetOne response");
							error = true;
						}

						if (response.ScriptData.ContainsKey("ourPlayer"))
						{
							data = response.ScriptData.GetGSData("ourPlayer");
							masterEntry.OurPlayerData = data.JSON;
						}
						else
						{
							status.Message = string.Format("GetProfileFromServer: Missing \"ourPlayer\" data from ProfileStoreGetOne response");
							Debug.LogError(Topic.Console, "Missing \"ourPlayer\" data from ProfileStoreGetOne response");
							error = true;
						}

						if (response.ScriptData.ContainsKey("playerDealership"))
						{
							data = response.ScriptData.GetGSData("playerDealership");
							masterEntry.DealershipData = data.JSON;
						}
						else
						{
							status.Message = string.Format("GetProfileFromServer: Missing \"playerDealership\" data from ProfileStoreGetOne response");
							Debug.LogError(Topic.Console, "Missing \"playerDealership\" data from ProfileStoreGetOne response");
							error = true;
						}

						if (response.ScriptData.ContainsKey("playerEventPrizes"))
						{
							data = response.ScriptData.GetGSData("playerEventPrizes");
							masterEntry.EventPrizesData = data.JSON;
						}
						else
						{
							status.Message = string.Format("GetProfileFromServer: Missing \"playerEventPrizes\" data from ProfileStoreGetOne response");
							Debug.LogError(Topic.Console, "Missing \"playerEventPrizes\" data from ProfileStoreGetOne response");
							error = true;
						}

						if (!error)
						{
							status.Message = "Transferring Profile...";
							status.Result = Status.eResult.Success;
						}
					}
					else
					{
						status.Message = string.Format("GetProfileFromServer: ERROR {0}", response.Errors.JSON);
					}

					status.Processing = false;
				});
		}

		public static IEnumerator DeleteProfileFromServer(ProfileData profile, Status status)
		{
			if (status.Processing)
				yield break;
			status.Processing = true;

			yield return new LogEventRequest()
				.SetEventKey("ProfileStoreDelete")
				.SetEventAttribute("name", profile.Path + profile.Name)
				.SetMaxResponseTimeInSeconds(10)
				.AwaitResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						// The message quotes Path + Name, the same full name that was sent to the
						// server.
						status.Message = string.Format("Removed \"{0}\" from the profile store", profile.Path + profile.Name);
						status.Result = Status.eResult.Success;
					}
					else
					{
						status.Message = string.Format("DeleteProfileFromServer: ERROR {0}", response.Errors.JSON);
					}

					status.Processing = false;
				});
		}

		/// <summary>
		/// Sends the name exactly as typed, so any slashes in it become folders when the list is
		/// next refreshed.
		/// </summary>
		public static IEnumerator SaveProfileToServer(string profileName, string profileDescription, Status status)
		{
			if (status.Processing)
				yield break;
			status.Processing = true;

			yield return new LogEventRequest()
				.SetEventKey("ProfileStoreSave")
				.SetEventAttribute("name", profileName)
				.SetEventAttribute("description", profileDescription)
				.SetMaxResponseTimeInSeconds(10)
				.AwaitResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						status.Message = string.Format("\"{0}\" profile saved!", profileName);
						status.Result = Status.eResult.Success;
					}
					else
					{
						status.Message = string.Format("SaveProfileToServer: ERROR {0}", response.Errors.JSON);
					}

					// Runs after either branch and replaces whatever message that branch set.
					if (response.ScriptData != null && response.ScriptData.ContainsKey("profileAlreadyExists"))
						status.Message = "A profile with the same name already exists!";

					status.Processing = false;
				});
		}

		/// <summary>
		/// Appends the raw profile entries to the caller's list. Result becomes Success only when
		/// at least one entry came back.
		/// </summary>
		public static IEnumerator GetProfilesFromServer(List<GSData> profiles, Status status)
		{
			if (status.Processing)
				yield break;
			status.Processing = true;

			yield return new LogEventRequest()
				.SetEventKey("ProfileStoreGet")
				.SetMaxResponseTimeInSeconds(10)
				.AwaitResponse((LogEventResponse response) =>
				{
					if (!response.HasErrors)
					{
						if (response.ScriptData == null)
						{
							status.Message = "Failed to retrieve profiles from the server";
						}
						else if (!response.ScriptData.ContainsKey("profiles"))
						{
							status.Message = "GetProfilesFromServer: There is no \"profiles\" key in the GSData";
							Debug.LogWarning(Topic.Console, "There is no \"profiles\" key in the GSData");
						}
						else // We're good!
						{
							foreach (GSData data in response.ScriptData.GetGSDataList("profiles"))
								profiles.Add(data);

							if (profiles == null || profiles.Count == 0)
							{
								status.Message = "There are no profiles on the server!";
								Debug.LogWarning(Topic.Console, "The profiles data is null or empty");
							}
							else
							{
								// The count picks the plural form: 1 gives "profile" and 2 gives
								// "profiles".
								status.Message = string.Format("Retrieved {0} profile{1} from the server", profiles.Count, profiles.Count == 1 ? string.Empty : "s");
								status.Result = Status.eResult.Success;
							}
						}
					}
					else
					{
						status.Message = string.Format("GetProfilesFromServer: ERROR {0}", response.Errors.JSON);
					}

					status.Processing = false;
				});
		}

		/// <summary>
		/// Expects a "transfers" list whose first element holds "transferList", and copies each
		/// item of that list into a TransferData. It returns false only when the key is missing or
		/// the outer list is null or empty.
		/// </summary>
		static bool ExtractTransfersFromResponse(GSData data, List<TransferData> Transfers)
		{
			if (!data.ContainsKey("transfers"))
			{
				Debug.LogError(Topic.Console, "There is no \"transfers\" key in the GSData");
				return false;
			}

			List<GSData> transfers = data.GetGSDataList("transfers");
			if (transfers == null || transfers.Count == 0)
			{
				Debug.LogError(Topic.Console, "The transfers data is null or empty");
				return false;
			}

			List<GSData> transferList = transfers[0].GetGSDataList("transferList");

			for (int i = 0; i < transferList.Count; ++i)
			{
				TransferData transfer = new TransferData();
				transfer.ProfileID = transferList[i].GetString("id");
				transfer.ProfileName = transferList[i].GetString("name");
				transfer.StackName = transferList[i].GetString("stack");
				Transfers.Add(transfer);
			}

			return true;
		}
	}
}
