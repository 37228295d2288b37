/// <summary>
/// Status carrying global and per-model servicing costs; both Reset and ResetToFail run the base
/// reset and then clear both references to null.
/// </summary>
public class ServicingCostManagerStatus : GenericStatus
{
    public ServicingGlobalCosts ServicingGlobalCosts;
    public ServicingModelCosts ServicingModelCosts;

    public override void Reset()
    {
        base.Reset();
        this.ServicingGlobalCosts = null;
        this.ServicingModelCosts = null;
    }

    public override void ResetToFail()
    {
        base.ResetToFail();
        this.ServicingGlobalCosts = null;
        this.ServicingModelCosts = null;
    }
}
