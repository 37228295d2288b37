public enum eTimeFormat
{
	Clock24H,
	Clock12H,
	APM,
}
