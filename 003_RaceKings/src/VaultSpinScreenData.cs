/// <summary>
/// Carries a box type set at construction; ToString labels it "InitialState".
/// </summary>
public class VaultSpinScreenData : UIScreenData
{
	public BankBoxPrize.eBoxType Mode;
	
	public VaultSpinScreenData(BankBoxPrize.eBoxType mode)
	{
		Mode = mode;
	}
	
	public override string ToString()
	{
		return "InitialState = {0}".Args(Mode);
	}

}
