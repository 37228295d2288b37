//Only used during initialization and react time request
public class RaceControllerResult : WrappedValue<eRaceControllerResult>
{
    /// <summary>
    /// Maps a GenericStatus onto the two-way result: Success stays Success, while Failure and any
    /// unlisted value become Fail.
    /// </summary>
    public void FromStatus(GenericStatus status)
    {
        switch (status.Value)
        {
            case eGenericStatus.Running:
                // Running has no matching result, so it is logged as an error and treated as Fail.
                eRaceControllerResult result = eRaceControllerResult.Fail; //makes no sense to be Running
                NetworkRaceController.Error("Eh?! GenericStatus is: {0}, converting to {1}", status, result);
                Set(result);
                break;

            case eGenericStatus.Success:
                Set(eRaceControllerResult.Success);
                break;

            case eGenericStatus.Failure:
            default:
                Set(eRaceControllerResult.Fail);
                break;
        }
    }
}
