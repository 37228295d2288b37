// A value that a coroutine fills in for its caller (coroutines can't have out parameters).
public class WrappedValue<T>
{
	private readonly T Initial;

	public T Value { get; private set; }

	public WrappedValue()
	{
	}

	public WrappedValue(T initial)
	{
		Initial = initial;
		Value = initial;
	}

	public void Set(T value)
	{
		Value = value;
	}

	public virtual void Reset()
	{
		Value = Initial;
	}

	public static implicit operator T(WrappedValue<T> wrapped)
	{
		return wrapped.Value;
	}

	public override string ToString()
	{
		return ValueUtils.ToString(Value);
	}
}
