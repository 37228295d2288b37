/*
 * Exposes skill-matching tuning values as read-only static properties backed by one replaceable
 * instance that starts with built-in defaults. SetFromReponse swaps in a whole new instance built
 * from the response's script data under the skillConfig key, and the values stay in place until a
 * later response replaces them.
 */
using GameSparks.Core;

public static class SkillConfig 
{
	private class SkillConfigData
	{
		public float WorstSkill = 1.25f;
		public float FTUECornerMul = 0.0375f;

		// Wager matches
		public float PreWagersAIAdvantageMin= -1;
		public float PreWagersAIAdvantageMax= -0.5f;
		// Race matches, prior to rematching being enabled
		public float PreRematchingEnabledAIAdvantageMin = -0.5f;
		public float PreRematchingEnabledAIAdvantageMax = -0.25f;

		public override string ToString () {
			return string.Format( "WorstSkill: {0}, FTUECornerMul: {1}, PreWagersAIAdvantageMin: {2}, PreWagersAIAdvantageMax: {3}, PreRematchingEnabledAIAdvantageMin: {4},PreRematchingEnabledAIAdvantageMax: {5}", WorstSkill, FTUECornerMul, PreWagersAIAdvantageMin, PreWagersAIAdvantageMax,PreRematchingEnabledAIAdvantageMin,PreRematchingEnabledAIAdvantageMax );
		}
	}
	/// <summary>
	/// Replaced as a whole rather than field by field, so reads see either the old set or the new
	/// set.
	/// </summary>
	private static SkillConfigData Instance = new SkillConfigData();

	public static float WorstSkill {
		get {
			return Instance.WorstSkill;
		}
	}

	public static float FTUECornerMul {
		get {
			return Instance.FTUECornerMul;
		}
	}

	public static float PreWagersAIAdvantageMin {
		get {
			return Instance.PreWagersAIAdvantageMin;
		}
	}

	public static float PreWagersAIAdvantageMax {
		get {
			return Instance.PreWagersAIAdvantageMax;
		}
	}

	public static float PreRematchingEnabledAIAdvantageMin {
		get {
			return Instance.PreRematchingEnabledAIAdvantageMin;
		}
	}

	public static float PreRematchingEnabledAIAdvantageMax {
		get {
			return Instance.PreRematchingEnabledAIAdvantageMax;
		}
	}

	public static void SetFromReponse( GSTypedResponse response )
	{
		GSData scriptData = response.ScriptData;

		// A response without script data or without the key leaves the current values untouched,
		// and a null conversion is logged and also keeps them.
		if( scriptData == null ) {
			return;
		}

		const string configScriptdataKey = "skillConfig";

		GSData data = scriptData.GetGSData(configScriptdataKey);

		if( data != null ) {
			var newSkilLConfig = data.ToObject<SkillConfigData>();

			if( newSkilLConfig != null ) {
				Instance = newSkilLConfig;
			} else {
				Debug.LogError( Topic.SkillMatching, "New SkillConfig null!" );
			}
		}
	}
}
