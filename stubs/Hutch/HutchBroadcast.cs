// Stand-in for the maker's (Hutch's) replay-recording and broadcast layer, HutchBroadcast (also spelt
// ZalnoviaBroadcast): there is no recorder here, so nothing is ever recorded or broadcast.
using UnityEngine;

public class HutchBroadcast : MonoBehaviour
{
	public enum EBroadcastProvider
	{
		k_eAll
	}

	public enum RecordError
	{
		None,
		UserDeclined
	}

	public bool IsRecording(EBroadcastProvider eProvider)
	{
		return false;
	}

	public bool IsBroadcasting(EBroadcastProvider eProvider)
	{
		return false;
	}

	public void StartRecording(bool bMicrophone, EBroadcastProvider eProvider)
	{
	}

	public void StopRecording(bool bShowPreview, EBroadcastProvider eProvider)
	{
	}

	public void StopBroadcast(EBroadcastProvider eProvider)
	{
	}

	public void ShowBroadcastUI(bool bShow, EBroadcastProvider eProvider)
	{
	}

	public void PreviewRecording(EBroadcastProvider eProvider)
	{
	}
}
