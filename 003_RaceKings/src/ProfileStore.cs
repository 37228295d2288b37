/*
 * Runs a debug panel, usable only while GameSparks is available and authenticated, that saves the
 * current profile under a name and description and lists saved profiles so each can be restored or
 * deleted. Every network action is started as a coroutine from ProfileStoreUtilities and reports
 * through one of three shared Status objects. The immediate-mode GUI reads those objects on every
 * redraw to show coloured messages and to grey out buttons while any request is busy.
 * Slash-separated profile names are split into a folder tree under Root, which is rebuilt on each
 * refresh and pruned locally after a successful delete.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ProfileStoreUtils;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public static class ProfileStore
{
	/// <summary>
	/// Widths in pixels, passed to GUILayout.Width for the main action buttons and the folder
	/// toggle buttons.
	/// </summary>
	private const int MainButtonWidth = 120;
	private const int FolderButtonWidth = 200;

	/// <summary>
	/// Flipped by the "GameSparks Login" button so that the credentials display stays open across
	/// redraws until the button is clicked again.
	/// </summary>
	private static bool ShowGameSparksLogin = false;

	private static string SaveName;
	private static string Description;

	/// <summary>
	/// Each Status is handed to a request and then read back by the panel. While its Processing
	/// flag is set, another request through the same Status returns without sending, and every
	/// button is drawn greyed.
	/// </summary>
	private static Status SaveStatus;
	private static Status ProfileStatus;
	private static Status TransferStatus;

	/// <summary>
	/// Starts as an empty folder so that DisplayProfiles has something to walk before the first
	/// refresh. It is replaced wholesale by GetProfilesCoroutine.
	/// </summary>
	private static ProfileFolder Root;
	private static List<TransferData> Transfers;

	private static GUIStyle BoxStyle;
	private static GUIStyle ActiveButtonStyle;
	private static GUIStyle InactiveButtonStyle;
	private static GUIStyle RichTextLabel;

	static ProfileStore()
	{
		SaveName = string.Empty;
		Description = string.Empty;

		SaveStatus = new Status();
		ProfileStatus = new Status();
		TransferStatus = new Status();

		Root = new ProfileFolder();
		Transfers = new List<TransferData>();

		BoxStyle = new GUIStyle((GUIStyle)"box");
		ActiveButtonStyle = new GUIStyle((GUIStyle)"button");
		InactiveButtonStyle = new GUIStyle((GUIStyle)"button");
		RichTextLabel = new GUIStyle((GUIStyle)"label");

		// The inactive style uses the pressed-state look for normal, hover and focus, so it
		// doesn't react to the mouse. Its text is darkened by 0.2 per channel, so white (1.0)
		// becomes 0.8.
		InactiveButtonStyle.normal = InactiveButtonStyle.active;
		InactiveButtonStyle.hover = InactiveButtonStyle.active;
		InactiveButtonStyle.focused = InactiveButtonStyle.active;
		Color c = InactiveButtonStyle.normal.textColor;
		c.r -= 0.2f;
		c.g -= 0.2f;
		c.b -= 0.2f;
		InactiveButtonStyle.normal.textColor = c;
		InactiveButtonStyle.hover.textColor = c;
		InactiveButtonStyle.focused.textColor = c;
		InactiveButtonStyle.active.textColor = c;
		RichTextLabel.richText = true;
	}

	[DebugPanelManualGUI]
	static void RenderDebugPanel()
	{
		if (!GS.Available || !GS.Authenticated)
		{
			GUILayout.Label("You must be connected to GameSparks to use this debug menu");
			return;
		}

		if (GUILayout.Button("GameSparks Login", GUILayout.Width(250)))
			ShowGameSparksLogin = !ShowGameSparksLogin;

		if (ShowGameSparksLogin)
			GameSparksRuntimeSwagger.RenderCredentialsDisplay();

		GUILayout.Label(SaveStatus.Result == Status.eResult.Fail ? ErrorMessage(SaveStatus.Message) : SuccessMessage(SaveStatus.Message), RichTextLabel);

		GUILayout.BeginHorizontal();
		// The style only changes how the button looks. A click still registers, and it is the
		// Processing check inside SaveProfileToServer that drops a repeated save.
		if (GUILayout.Button("Save", GetButtonStyle(), GUILayout.Width(MainButtonWidth)))
		{
			CoroutineHelper.StartCoroutine(ProfileStoreUtilities.SaveProfileToServer(SaveName, Description, SaveStatus));
			SaveStatus.Message = SaveStatus.Result == Status.eResult.Fail ? ErrorMessage(SaveStatus.Message) : SuccessMessage(SaveStatus.Message);
		}
		// TextField returns the edited text, so the result must be stored back on every redraw or
		// typing would be lost.
		SaveName = GUILayout.TextField(SaveName);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Description:", GUILayout.Width(MainButtonWidth));
		Description = GUILayout.TextArea(Description);
		GUILayout.EndHorizontal();

		GUILayout.Space(50);

		GUILayout.Label(TransferStatus.Result == Status.eResult.Fail ? ErrorMessage(TransferStatus.Message) : SuccessMessage(TransferStatus.Message), RichTextLabel);

		GUILayout.Label(ProfileStatus.Result == Status.eResult.Fail ? ErrorMessage(ProfileStatus.Message) : SuccessMessage(ProfileStatus.Message), RichTextLabel);

		if (GUILayout.Button("Refresh Profiles List", GetButtonStyle(), GUILayout.Width(FolderButtonWidth)))
		{
			CoroutineHelper.StartCoroutine(GetProfilesCoroutine(ProfileStatus));
		}

		GUILayout.Space(20);

		// Horizontal indent in pixels. DisplayProfiles raises it by 30 for each level of folder
		// nesting.
		int indent = 0;
		DisplayProfiles(Root, ref indent);
	}

	/// <summary>
	/// Draws one boxed row per transfer entry, showing its id, name and stack in fixed-width
	/// labels.
	/// </summary>
	static void DisplayTransferList()
	{
		for (int i = 0; i < Transfers.Count; ++i)
		{
			using (new GuiVertical(BoxStyle))
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label(Transfers[i].ProfileID, GUILayout.Width(350));
				GUILayout.Label(Transfers[i].ProfileName, GUILayout.Width(250));
				GUILayout.Label(Transfers[i].StackName, GUILayout.Width(200));

				if (GUILayout.Button("Duplicate List", GetButtonStyle(), GUILayout.Width(150)))
				{
				}
				if (GUILayout.Button("Remove", GetButtonStyle(), GUILayout.Width(150)))
				{
				}
				GUILayout.EndHorizontal();
			}
		}
	}

	/// <summary>
	/// Draws this folder's profiles first and then its child folders as toggle buttons. Each open
	/// child is drawn recursively with the indent raised by 30, and the indent is restored
	/// afterwards so that siblings line up. For example, a profile in Root/A/B is drawn at indent
	/// 60.
	/// </summary>
	static void DisplayProfiles(ProfileFolder current, ref int indent)
	{
		for (int i = 0; i < current.Profiles.Count; i++)
		{
			using (new GuiVertical(BoxStyle))
			{
				IndentedLabel(current.Profiles[i].Name, indent);
				IndentedLabel(current.Profiles[i].Description, indent);

				GUILayout.BeginHorizontal();
				GUILayout.Space(indent);
				if (GUILayout.Button("Restore", GetButtonStyle(), GUILayout.Width(MainButtonWidth)))
				{
					// This is not a coroutine. On a successful server reply it disconnects and
					// quits the application, so no local tree update follows.
					ProfileStoreUtilities.RestoreProfileAndShutDown(current.Profiles[i], ProfileStatus);
				}

				if (GUILayout.Button("Delete", GetButtonStyle(), GUILayout.Width(MainButtonWidth)))
				{
					CoroutineHelper.StartCoroutine(DeleteProfileCoroutine(current.Profiles[i], ProfileStatus));
				}

				GUILayout.EndHorizontal();
			}
		}

		for (int i = 0; i < current.Children.Count; i++)
		{
			if (IndentedButton(current.Children[i].Name, indent, ActiveButtonStyle, FolderButtonWidth))
				current.Children[i].Open = !current.Children[i].Open;

			indent += 30;
			if (current.Children[i].Open)
				DisplayProfiles(current.Children[i], ref indent);
			indent -= 30;
		}
	}

	/// <summary>
	/// Waits for the server delete and removes the entry from the local tree only on Success. The
	/// tree then matches the server without a full refresh.
	/// </summary>
	static IEnumerator DeleteProfileCoroutine(ProfileData profile, Status status)
	{
		yield return CoroutineHelper.StartCoroutine(ProfileStoreUtilities.DeleteProfileFromServer(profile, status));

		if (status.Result == Status.eResult.Success)
		{
			RemoveProfileLocally(profile);
		}
	}

	/// <summary>
	/// The callback fills this list. The tree is replaced only on Success, so a failed or empty
	/// refresh leaves the previous tree on screen.
	/// </summary>
	static IEnumerator GetProfilesCoroutine(Status status)
	{
		List<GSData> profiles = new List<GSData>();

		yield return CoroutineHelper.StartCoroutine(ProfileStoreUtilities.GetProfilesFromServer(profiles, status));

		if (status.Result == Status.eResult.Success)
		{
			Root = new ProfileFolder();
			Root.Name = "Root";

			for (int i = 0; i < profiles.Count; ++i)
			{
				string name = profiles[i].GetString("profileName");
				// Entries without a profileName can't be placed in the tree and are skipped.
				if (string.IsNullOrEmpty(name))
					continue;

				// For example, "Cars/Fast/Test" splits into ["Cars","Fast","Test"], which gives
				// folders Cars and Fast and a profile named Test.
				string[] hierarchy = name.Split("/", StringSplitOptions.None);
				int index = 0;
				CreateFolderHierarchy(Root, profiles[i], ref hierarchy, ref index);
			}
		}
	}

	/// <summary>
	/// Walks the name segments using the shared ref index. Each segment except the last finds or
	/// creates a child folder with exactly that name, so profiles that share a prefix end up in the
	/// same folder. The last segment becomes the profile.
	/// </summary>
	static void CreateFolderHierarchy(ProfileFolder current, GSData data, ref string[] hierarchy, ref int index)
	{
		if (index == (hierarchy.Length - 1))
		{
			var profile = new ProfileData();
			profile.Name = hierarchy[index];
			profile.Description = data.GetString("profileDescription") ?? string.Empty;

			// Rebuilds the folder part of the name with a trailing slash, for example
			// "Cars/Fast/". Path + Name then reproduces the full server name used by restore and
			// delete.
			for (int i = 0; i < hierarchy.Length - 1; ++i)
				profile.Path += hierarchy[i] + "/";

			current.Profiles.Add(profile);
		}
		else
		{
			var expectedFolderName = hierarchy[index++];

			var existingFolderIndex = current.Children.FindIndex(x => x.Name == expectedFolderName);
			if (existingFolderIndex == -1)
			{
				var folder = new ProfileFolder();
				folder.Name = expectedFolderName;
				folder.Parent = current;
				current.Children.Add(folder);

				CreateFolderHierarchy(folder, data, ref hierarchy, ref index);
			}
			else
			{
				CreateFolderHierarchy(current.Children[existingFolderIndex], data, ref hierarchy, ref index);
			}
		}
	}

	/// <summary>
	/// Finds the folder holding a profile with this name, searching depth-first with the current
	/// folder checked before its children. It then removes the profile by reference and prunes any
	/// folders left empty.
	/// </summary>
	static void RemoveProfileLocally(ProfileData profile)
	{
		var parent = FindParentOfProfile(Root, profile.Name);

		if (parent != null)
		{
			parent.Profiles.Remove(profile);
		}
		else
		{
			Debug.LogWarning(Topic.Console, "Couldn't find parent of profile {0}", profile.Name);
		}

		RemoveEmptyFolders(Root);
	}

	static ProfileFolder FindParentOfProfile(ProfileFolder current, string profileName)
	{
		var index = current.Profiles.FindIndex(x => x.Name == profileName);
		if (index >= 0)
			return current;

		for (int i = 0; i < current.Children.Count; ++i)
		{
			var result = FindParentOfProfile(current.Children[i], profileName);
			if (result != null)
				return result;
		}

		return null;
	}

	/// <summary>
	/// Works post-order, so a parent emptied only through its children's removal is removed too. It
	/// iterates backwards because a child removes itself from this same list. Root has no Parent
	/// and is never removed.
	/// </summary>
	static void RemoveEmptyFolders(ProfileFolder current)
	{
		for (int i = current.Children.Count - 1; i >= 0; --i)
			RemoveEmptyFolders(current.Children[i]);

		if (current.Profiles.Count == 0 && current.Children.Count == 0 && current.Parent != null)
			current.Parent.Children.Remove(current);
	}

	// This could be done via just padding the string, but being a proportional width text, spaces don't take the same amount as normal characters
	static void IndentedLabel(string text, int indent)
	{
		using (new GuiHorizontal())
		{
			GUILayout.Space(indent);
			GUILayout.Label(text);
		}
	}

	static int GetProfileCount(ProfileFolder current)
	{
		int count = current.Profiles.Count;

		for (int i = 0; i < current.Children.Count; ++i)
			count += GetProfileCount(current.Children[i]);

		return count;
	}

	/// <summary>
	/// Puts the indent in front of the button in its own horizontal group and returns whether the
	/// button was clicked.
	/// </summary>
	static bool IndentedButton(string text, int indent, GUIStyle style, int textWidth)
	{
		bool result = false;
		using (new GuiHorizontal())
		{
			GUILayout.Space(indent);
			result = GUILayout.Button(text, style, GUILayout.Width(textWidth));
		}

		return result;
	}

	static GUIStyle GetButtonStyle()
	{
		// If any one of the three operations is busy, every button is drawn greyed.
		return (SaveStatus.Processing || ProfileStatus.Processing  || TransferStatus.Processing) ? InactiveButtonStyle : ActiveButtonStyle;
	}

	static GUIStyle GetInactiveStyle()
	{
		return InactiveButtonStyle;
	}

	static string ErrorMessage(string message)
	{
		// Wraps the text in colour markup. This only renders because RichTextLabel has richText
		// enabled.
		return StringExtensions.RichText(message, "red");
	}

	static string SuccessMessage(string message)
	{
		return StringExtensions.RichText(message, "green");
	}
}
