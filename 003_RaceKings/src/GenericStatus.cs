/// <summary>
/// Base-class to derive specific response types from so that the same code can examine the status,
/// i.e. and not bother about any other response content.
/// </summary>
public class GenericStatus : WrappedValue<eGenericStatus>
{
	public GenericStatus()
	{
	}
	
	/// <summary>
	/// Only eGenericStatus.Success counts as success; every other value is failure.
	/// </summary>
	public bool Success
	{	get { return Value == eGenericStatus.Success; }
	}
	
	public virtual void ResetToFail()
	{	Set(eGenericStatus.Fail);
	}
}
