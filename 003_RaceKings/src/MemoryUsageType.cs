// The kinds of engine object whose memory use MemoryUsageTrackers counts.
public enum MemoryUsageType
{
	Texture,
	Mesh,
	Material,
	AnimationClip,
}
