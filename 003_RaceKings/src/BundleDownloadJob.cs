using System;

// One bundle in the download queue: the queue starts it, reports progress and finishes it.
public class BundleDownload
{
	public BundleDownload(BundleInfo bundle)
	{
		Bundle = bundle;
	}

	public BundleInfo Bundle { get; private set; }

	private bool Downloading;

	private float Progress;

	// Called with whether the download succeeded, each time it finishes.
	public event Action<bool> Finished;

	public void Start()
	{
		Downloading = true;
		Progress = 0f;
	}

	public void Update(float progress)
	{
		Progress = progress;
	}

	public void Finish(bool success)
	{
		Downloading = false;
		if (success)
		{
			Progress = 1f;
		}
		if (Finished != null)
		{
			Finished(success);
		}
	}
}
