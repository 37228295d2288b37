/*
 * Prize entry that shows a small car snapshot for a variant once it has been rendered. A single
 * pending request is tracked: GenerateSnapshot ignores new calls while one is outstanding,
 * CancelSnapshot clears the pending state only if the cancel succeeds, and the completion callback
 * shows the image.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RankScreen_BlueprintPrize : RankScreen_BasePrize {

    [SerializeField]
    Image CarSnapshot;

	private string VariantID;
	private bool WaitingForSnapshot;

	public void Awake()
	{
        // The image stays hidden until a snapshot arrives, so no empty frame is shown.
        CarSnapshot.gameObject.SetActive(false);
    }

    public void GenerateSnapshot(string variantId)
    {
		// While a request is pending, any later call is dropped, even one for a different variant.
		if(WaitingForSnapshot)
			return;
		
		VariantID = variantId;
        CarPhotoStudio.RequestSnapshot(CarPhotoStudio.eSnapshotSize.Small, variantId, CarPhotoStudio.eRenderCameras.MyCarsCameraSetup, OnSnapshotGenerated);
		WaitingForSnapshot = true;
    }

	public void CancelSnapshot()
	{
		if(string.IsNullOrEmpty(VariantID) || !WaitingForSnapshot)
			return;
		
		// The pending flag is cleared only when the studio confirms the cancel; otherwise the
		// callback is still expected.
		if(!CarPhotoStudio.CancelSnapshot(VariantID, CarPhotoStudio.eSnapshotSize.Small))
		{
			Debug.LogWarning(Topic.Svelte, "Couldn't cancel small snapshot of {0}!", VariantID);
		}
		else
		{
			WaitingForSnapshot = false;
		}
	}
	
    void OnSnapshotGenerated(bool success, Texture2D snapshot)
    {
        if (!success || snapshot == null)
        {
            Debug.LogError(Topic.Svelte, "Failed to generate snapshot for Variant {0} on the Rank screen!", VariantID);
            return;
        }

        try
        {
            // The sprite covers the whole texture and uses the image's own pivot, so it lines up
            // with the layout.
            CarSnapshot.sprite = Sprite.Create(snapshot, new Rect(0, 0, snapshot.width, snapshot.height), CarSnapshot.rectTransform.pivot);
            CarSnapshot.gameObject.SetActive(true);
			WaitingForSnapshot = false;
        }
        catch (Exception e)
        {
            Debug.LogError(Topic.Svelte, "Exception trying to assign car snapshot: {0}", e);
        }
    }
}
