/*
 * Holds a session id and the car upgrade status at session start; Uploaded is left out of both
 * equality and JSON serialization.
 */
using UnityEngine;

public struct SessionData
{
	public int CurrentSessionId;
	public CarUpgradeStatus InitialSessionCarUpgradeStatus;
	[LitJson.JsonIgnore]
	public bool Uploaded;

	public bool EqualTo( SessionData rhs )
	{
		return CurrentSessionId == rhs.CurrentSessionId && InitialSessionCarUpgradeStatus == rhs.InitialSessionCarUpgradeStatus;
	}

	public override string ToString()
	{
		return string.Format( "CurrentSessionId: {0}, InitialCarUpgradeStatus: {1}, Uploaded: {2}", CurrentSessionId, InitialSessionCarUpgradeStatus, Uploaded );
	}
}
