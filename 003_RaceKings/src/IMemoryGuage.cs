// Something that measures a kind of memory use.
public interface IMemoryGuage
{
	long BytesUsed { get; }
	float MibUsed { get; }
}
