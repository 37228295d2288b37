public partial class SessionManager
{
	/// <summary>
	/// The player's skill of the given type: the current skill is the session's (or, before the session has one,
	/// the track and class skill), clamped as the skill properties clamp it when asked.
	/// </summary>
	public float GetSkill(UpdateSkillRequest.SkillType skillType, bool clamp)
	{
		if (clamp)
		{
			return SessionSkill;
		}

		return SessionSkill_ > 0.0f ? SessionSkill_ : TrackAndClassSkill_;
	}
}
