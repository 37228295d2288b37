/// <summary>
/// Carries one IAPScreenMode set at construction; ToString formats it as InitialState.
/// </summary>
public class IAPScreenData : UIScreenData
{
	public IAPScreenMode InitialState;
	
	public IAPScreenData(IAPScreenMode mode)
	{
		InitialState = mode;
	}

	public override string ToString()
	{
		return "InitialState = {0}".Args(InitialState);
	}
}
