using System.Collections;
using UnityEngine;

/// <summary>
/// The very flimsy AI for the opponent during the post-race betting period. This is
/// only used in single-player mode, because in multiplayer the player will be
/// interacting with real opponents.
/// </summary>
public class BettingScreenAI : MonoBehaviour
{
    public enum eOpponentChoice { Undecided, Pass, Hold, Match, Raise }
    public eOpponentChoice AIChoice = eOpponentChoice.Undecided;

    // In multiplayer, the players have agreement to rematch, and is displayed by a "gut" reading which raises to
    // signify their enthusiasm for rematching.
    [HideInInspector]
    public float GutsLevel = 0f;

    private BettingScreen Screen;
    private Coroutine AILoopCoroutine;
    
    private int   TurnNumber;
    private long  InitialPot;
    private long  TotalPot;
    private long  TotalPotIfMatchNext;
    private long  TotalPotIfRaiseNext;
    private bool  OpponentHasGoneAllIn;
    private bool  HasRaised;
    

    /// <summary>
    /// Needs a BettingScreen on the same GameObject. Each call starts another loop.
    /// </summary>
    public void  StartAI()
    {
        Screen = gameObject.GetComponent<BettingScreen>();
        AILoopCoroutine = StartCoroutine(AILoop());
    }

    private IEnumerator AILoop()
    {
        while (true)
        {
            // Rematch needs all three: RematchNumber of 1 or less, TurnNumber below 2, and an
            // InitialPot under 2,000,000. This is re-evaluated every frame, so it follows the
            // latest UpdateSituation values.
            bool canRematch = RaceInfo.RematchNumber <= 1 && TurnNumber < 2 && InitialPot < 2000000;

            // First turn checking.
            if (Screen.State == BettingScreen.eScreenState.LocalPlayerTurn ||
                Screen.State == BettingScreen.eScreenState.WaitingForOpponent)
            {
                // The AI decides once per turn. AIChoice stays set until UpdateSituation resets it
                // to Undecided. This branch only records the choice and starts no Screen action.
                if (AIChoice == eOpponentChoice.Undecided)
                {
                    yield return new WaitForSeconds(Random.Range(1f, 3f));    // To appear more human-like.
                    float roll = Random.Range(0f, 1.0f);
                    // The debug flag overrides both the roll and the rematch check.
                    if (RaceInfo.ForcePostRaceBettingDebugAI)
                        AIChoice = eOpponentChoice.Match;   // In debug mode, the opponent always matches the player's bet.
                    else if (canRematch && roll < 0.5f)
                        AIChoice = eOpponentChoice.Match;
                    else
                        AIChoice = eOpponentChoice.Pass;
                }
            }

            if (Screen.State == BettingScreen.eScreenState.RemotePlayerTurn)
            {
                // AIChoice is set before the Screen action starts, so later frames skip this block
                // until the next UpdateSituation.
                if (AIChoice == eOpponentChoice.Undecided)
                {
                    yield return new WaitForSeconds(Random.Range(1f, 3f));    // To appear more human-like.
                    if (canRematch)
                    {
                        // Roll 0 to 1: below 0.25 raises (25%), from 0.25 to 0.5 matches, and the
                        // rest holds.
                        float roll = Random.Range(0f, 1.0f);

                        if (TurnNumber < 2)
                        {
                            // Second turn, raise or hold, the first turn decision was to match.
                            if (roll < 0.25f)
                            {
                                AIChoice = eOpponentChoice.Raise;
                                StartCoroutine(Screen.Raise(false));
                                HasRaised = true;
                            }
                            else
                            {
                                AIChoice = eOpponentChoice.Hold;
                                StartCoroutine(Screen.Hold(false));
                            }
                        }
                        else
                        {
                            // Later turns, will raise, match, or hold.
                            if (roll < 0.25f)
                            {
                                AIChoice = eOpponentChoice.Raise;
                                StartCoroutine(Screen.Raise(false));
                                HasRaised = true;
                            }
                            else if (roll < 0.5f)
                            {
                                AIChoice = eOpponentChoice.Match;
                                StartCoroutine(Screen.Match(false));
                            }
                            else
                            {
                                AIChoice = eOpponentChoice.Hold;
                                StartCoroutine(Screen.Hold(false));
                            }
                        }
                    }
                    else
                    {
                        AIChoice = eOpponentChoice.Hold;
                        StartCoroutine(Screen.Hold(false));
                    }
                }
            }

            // Waits one frame between passes. Without it the endless loop would never yield and
            // would freeze the frame.
            yield return 0;
        }
    }

    /// <summary>
    /// Call once per turn with the new pot figures. It also clears the previous choice so the loop
    /// decides again.
    /// </summary>
    public void  UpdateSituation(int turnNumber, long totalPot, long potIfMatch, long potIfRaise,
        bool opponentGoneAllIn)
    {
        AIChoice = eOpponentChoice.Undecided;   // Reset AI every turn.

        TurnNumber = turnNumber;
        TotalPot = totalPot;

        // Cache initial pot for rematch checking.
        if (InitialPot == 0)
            InitialPot = TotalPot;

        TotalPotIfMatchNext = potIfMatch;
        TotalPotIfRaiseNext = potIfRaise;
        OpponentHasGoneAllIn = opponentGoneAllIn;
    }

    /// <summary>
    /// Does nothing if StartAI was never called.
    /// </summary>
    public void  StopAI()
    {
        if (AILoopCoroutine != null)
            StopCoroutine(AILoopCoroutine);
    }

    /// <summary>
    /// Example: 0.1234 becomes "12.34%".
    /// </summary>
    string  Percentageise(float number)
    {
        return (number * 100.0f).ToString("F2") + "%";
    }
}
