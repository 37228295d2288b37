// The skill update sent to the server; callers name only which of the player's skills they mean.
public class UpdateSkillRequest
{
	public enum SkillType
	{
		Current,
	}
}
