public enum eNetworkOverlayMetricsState
{
	Normal,
}
