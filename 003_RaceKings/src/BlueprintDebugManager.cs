/*
 * Static debug panel that lists every blueprint car variant returned by the server, with the
 * player's held piece count and buttons to change it. The first GUI pass requests the list once.
 * Until GotData stores it sorted by variant ID, each pass shows a waiting label; after that, every
 * pass looks up the profile's counts afresh.
 */
using System.Collections.Generic;

[DebuggableClass(DebugPanelFlags.StaticOnly)]
public class BlueprintDebugManager
{
	private static List< CarInventoryItem > BlueprintVariants;
	/// <summary>
	/// Set when the request is sent and never cleared, so a second request is never made.
	/// </summary>
	private static bool WaitingForResults;

	private static void GotData( List< CarInventoryItem > list )
	{
		list.Sort( (a, b) => a.CarVariantID.CompareTo(b.CarVariantID) );

		BlueprintVariants = list;
	}

	[DebugPanelManualGUI]
	private static void OnRenderGUI()
	{
		if (BlueprintVariants == null)
		{
			if (!WaitingForResults)
			{
				MongzsAwesomeServerHacks.GetBlueprintCars(GotData);
				WaitingForResults = true;
			}

			UnityEngine.GUILayout.Label("Waiting for blueprint cars from the server...");
		}
		else
		{
			PlayerProfile profile = ProfileManager.PlayerProfile;

			foreach (CarInventoryItem car in BlueprintVariants)
			{
				UnityEngine.GUILayout.Label(new string('-',131));

				using (new GuiHorizontal())
				{
					UnityEngine.GUILayout.Label(car.CarVariantID, UnityEngine.GUILayout.Width(500));

					CarBlueprintData blueprint = profile.BlueprintPieces.Find( x => x.CarVariant.CarVariantID == car.CarVariantID );
					// Variants with no profile entry show zero held.
					int pieces = blueprint != null ? blueprint.Pieces : 0;
					UnityEngine.GUILayout.Label(string.Format("{0} / {1}",pieces,car.BlueprintPiecesRequired), UnityEngine.GUILayout.Width(100));

					if (UnityEngine.GUILayout.Button("+", UnityEngine.GUILayout.ExpandWidth(false)))
					{
						// + sends a change of one, only while below the requirement.
						if (pieces < car.BlueprintPiecesRequired)
                            MongzsAwesomeServerHacks.SetBlueprintPieces(car.CarVariantID, 1);
					}
					if (UnityEngine.GUILayout.Button("+++", UnityEngine.GUILayout.ExpandWidth(false)))
					{
						// +++ sends the whole shortfall, e.g. 3 of 10 held sends 7.
						if (pieces < car.BlueprintPiecesRequired)
                            MongzsAwesomeServerHacks.SetBlueprintPieces(car.CarVariantID, car.BlueprintPiecesRequired - pieces);
					}

					UnityEngine.GUILayout.Space(20);

					if (UnityEngine.GUILayout.Button("-", UnityEngine.GUILayout.ExpandWidth(false)))
					{
						// - and --- only act when pieces are held; --- sends minus the held count
						// to empty it.
						if (pieces > 0)
                            MongzsAwesomeServerHacks.SetBlueprintPieces(car.CarVariantID, -1);
					}
					if (UnityEngine.GUILayout.Button("---", UnityEngine.GUILayout.ExpandWidth(false)))
					{
						if (pieces > 0)
                            MongzsAwesomeServerHacks.SetBlueprintPieces(car.CarVariantID, -pieces);
					}
				}
			}
		}
	}
}
