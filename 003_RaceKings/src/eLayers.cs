using System;

// The car's physics layers, as RaycastMask turns them into layer masks.
[Flags]
public enum eLayers
{
	None = 0,
	CarCollider = 1 << 0,
	CarWheel = 1 << 1,
	RenderToDepthProxy = 1 << 2,
	Car = CarCollider | CarWheel | RenderToDepthProxy,
}
