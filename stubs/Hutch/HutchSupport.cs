// Stand-in for the maker's (Hutch's) Helpshift support layer, HutchSupport (also spelt ZalnoviaSupport): there is no
// support service, so no FAQ is shown and no metadata is ever asked for.
using System;
using System.Collections.Generic;
using UnityEngine;

public class HutchSupport : MonoBehaviour
{
	public enum eHelpshiftSection
	{
		crews
	}

	// Asked for the metadata and tags sent with a support request.
	public event Action<Dictionary<string, object>, List<string>> UpdateMetadata;

	public static HutchSupport Get
	{
		get { return HutchInstance.Find<HutchSupport>(); }
	}

	public void ShowFAQ()
	{
	}

	public void ShowFAQSection(eHelpshiftSection section)
	{
	}
}
