/// <summary>
/// The GameSparks keys of each build stage, kept in the BuildSettings asset.
/// </summary>
[System.Serializable]
public class GSStageKeysCollection
{
}
