/// <summary>
/// Names each build stage; BuildSettings.CurrentName and Current switch on it.
/// </summary>
public enum BuildSettingsName
{
	Dev,
	QA,
	External,
	Prod,


	BenDev,
	TimDev,
	CarlDev,
	JoolsDev,
	JohnDev,
	SeanDev,
	GeoffDev,
	BayDev,

	BetaDev,
	BetaQA,
	BetaExternal,

	GameSparksReview
}
