using System;

// How CarPhotoStudio treats a snapshot request.
[Flags]
public enum PhotoStudioFlags
{
	None = 0,
	DontCache = 1 << 0,
	FrontOfQueue = 1 << 1,
}
