// Names of the event attributes the game sends with its logged server events
public static class RequestParamIds
{
    public const string DRIVENOW_FINAL_SKILL = "DRIVENOW_FINAL_SKILL";
    public const string DRIVENOW_INITIAL_SKILL = "DRIVENOW_INITIAL_SKILL";
}
