/*
 * Holds the chosen GameSparks build stage and one set of BuildToggles per stage as a Unity
 * ScriptableObject asset, and exposes them through static accessors. CurrentStage returns the
 * stored stage. CurrentName turns that stage into the matching BuildSettingsName. Current uses the
 * name to pick the toggle set. All of them read through the private Instance accessor, so callers
 * can check IsLoaded first, because Instance only logs an error when no instance is held.
 */
using UnityEngine;
using GameSparks.Core;

/// <summary>
/// Asset to determine the build stage of the game
/// </summary>
[System.Serializable]
public class BuildSettings : ScriptableObject
{
	private const string AssetName = "BuildSettings";

	/// <summary>
	/// Backing field for Instance; IsLoaded tests it directly so that checking does not log the
	/// error.
	/// </summary>
	private static BuildSettings Instance_;
	private static BuildSettings Instance
	{
		get
		{
			if (Instance_ != null)
				return Instance_;

			// Reached only when no instance is held: the error is logged and null is still
			// returned, and the static accessors below dereference that result.
			Debug.LogError("We shouldn't be trying to get an Instance of the Build Settings outside the Unity Editor (we should be using GameSparksSettings instead!)");
			return Instance_;
		}
	}

	public static bool IsLoaded
	{
		get { return Instance_ != null; }
	}

	[SerializeField]
	private GSStageKeysCollection GSKeys;

	/// <summary>
	/// The active stage; CurrentStage, CurrentName and Current all derive their results from this
	/// value.
	/// </summary>
	public eGSBuildStage GSBuildStage;

	/// <summary>
	/// Each stage has its own toggle set, created with the BuildToggles defaults so a new asset
	/// starts with non-null sets.
	/// </summary>
	public BuildToggles DevSettings = new BuildToggles();
	public BuildToggles QASettings = new BuildToggles();
	public BuildToggles ExternalSettings = new BuildToggles();
	public BuildToggles ProdSettings = new BuildToggles();
	public BuildToggles BenDevSettings = new BuildToggles();
	public BuildToggles TimDevSettings = new BuildToggles();
	public BuildToggles CarlDevSettings = new BuildToggles();
	public BuildToggles JoolsDevSettings = new BuildToggles();
	public BuildToggles JohnDevSettings = new BuildToggles();
	public BuildToggles SeanDevSettings = new BuildToggles();
	public BuildToggles GeoffDevSettings = new BuildToggles();
	public BuildToggles BayDevSettings = new BuildToggles();
	public BuildToggles BetaDevSettings = new BuildToggles();
	public BuildToggles BetaQASettings = new BuildToggles();
	public BuildToggles BetaExternalSettings = new BuildToggles();
	public BuildToggles GameSparksReviewSettings = new BuildToggles();

	/// <summary>
	/// Gets the current stage.
	/// </summary>
	/// <value>The current stage.</value>
	public static eGSBuildStage CurrentStage
	{
		// Reads through Instance, so it logs an error when no asset is held.
		get{ return Instance.GSBuildStage; }
	}

	/// <summary>
	/// Gets the type of the GSBuild.
	/// </summary>
	/// <value>The type of the GS build.</value>
	public static BuildSettingsName CurrentName
	{
		get
		{ 
			// Maps each eGSBuildStage member to the BuildSettingsName of the same name, for
			// example eGSBuildStage.QA gives BuildSettingsName.QA.
			switch(Instance.GSBuildStage)
			{
			case eGSBuildStage.Dev: return BuildSettingsName.Dev;
			case eGSBuildStage.Prod: return BuildSettingsName.Prod;
			case eGSBuildStage.QA: return BuildSettingsName.QA;
			case eGSBuildStage.External: return BuildSettingsName.External;
			
			case eGSBuildStage.BenDev: return BuildSettingsName.BenDev;
			case eGSBuildStage.TimDev: return BuildSettingsName.TimDev;
			case eGSBuildStage.CarlDev: return BuildSettingsName.CarlDev;
			case eGSBuildStage.JoolsDev: return BuildSettingsName.JoolsDev;
			case eGSBuildStage.JohnDev: return BuildSettingsName.JohnDev;
			case eGSBuildStage.SeanDev: return BuildSettingsName.SeanDev;
			case eGSBuildStage.GeoffDev: return BuildSettingsName.GeoffDev;
			case eGSBuildStage.BayDev: return BuildSettingsName.BayDev;
			case eGSBuildStage.BetaDev: return BuildSettingsName.BetaDev;
				
			case eGSBuildStage.BetaQA: return BuildSettingsName.BetaQA;
			case eGSBuildStage.BetaExternal: return BuildSettingsName.BetaExternal;
			case eGSBuildStage.GameSparksReview: return BuildSettingsName.GameSparksReview;
				
			// A stage value with no case here falls back to Dev after the error is logged.
			default:
				Debug.LogError("Unrecognised eGSBuildStage {0}, returning \"Dev\"", Instance.GSBuildStage);
				return BuildSettingsName.Dev;
			}
		}
	}

	public static BuildToggles Current
	{
		get
		{
			// Picks the toggle set by name: stage QA gives name QA and so QASettings, and a stage
			// CurrentName did not recognise has already become Dev and gets DevSettings.
			switch(CurrentName)
			{
			case BuildSettingsName.Dev: return Instance.DevSettings;
			case BuildSettingsName.Prod: return Instance.ProdSettings;
			case BuildSettingsName.QA: return Instance.QASettings;
			case BuildSettingsName.External: return Instance.ExternalSettings;
			
			case BuildSettingsName.BenDev: return Instance.BenDevSettings;
			case BuildSettingsName.TimDev: return Instance.TimDevSettings;
			case BuildSettingsName.CarlDev: return Instance.CarlDevSettings;
			case BuildSettingsName.JoolsDev: return Instance.JoolsDevSettings;
			case BuildSettingsName.JohnDev: return Instance.JohnDevSettings;
			case BuildSettingsName.SeanDev: return Instance.SeanDevSettings;
			case BuildSettingsName.GeoffDev: return Instance.GeoffDevSettings;
			case BuildSettingsName.BayDev: return Instance.BayDevSettings;
			case BuildSettingsName.BetaDev: return Instance.BetaDevSettings;
				
			case BuildSettingsName.BetaQA: return Instance.BetaQASettings;
			case BuildSettingsName.BetaExternal: return Instance.BetaExternalSettings;
			case BuildSettingsName.GameSparksReview: return Instance.GameSparksReviewSettings;
				
			// Reached only for a name with no case here; CurrentName is evaluated again to build
			// the message.
			default:
				Debug.LogError("Unrecognised BuildSettingsName {0}, returning Dev Settings", CurrentName);
				return Instance.DevSettings;
			}
		}
	}

}
