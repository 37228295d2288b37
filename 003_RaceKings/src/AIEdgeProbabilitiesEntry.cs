/// <summary>
/// Holds one server-sent row of AI edge probabilities: a car class, a pip count and a probability
/// array. IsValid requires a non-empty class, pips from 0 to 249 and 1 to 14 probabilities, and
/// ToString formats either the valid or the invalid case for logs.
/// </summary>
public class AIEdgeProbabilitiesEntry
{
	private const int SanityCheckMaxPips = 250;
	private const int SanityCheckMaxProbabilities = 15;

	public string Class;
	public int Pips;
	public float[] Probs;

	public bool IsValid()
	{
		return !string.IsNullOrEmpty(Class)
			&& Pips >= 0 && Pips < SanityCheckMaxPips
			&& Probs != null && Probs.Length > 0 && Probs.Length < SanityCheckMaxProbabilities;
	}

	public override string ToString()
	{
		if (IsValid())
		{
			return string.Format("Valid: Class: {0}, Pips: {1}, Probs: {2}",
				Class ?? "(null)", Pips, Probs.Join(", "));
		}

		return string.Format("Invalid: Class: {0}, Pips: {1}, Probs.Length: {2}",
			Class ?? "(null)", Pips, Probs == null ? "(null)" : Probs.Length.ToString());
	}
}
