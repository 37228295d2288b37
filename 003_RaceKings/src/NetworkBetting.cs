/*
 * Exchanges betting decisions with the opponent over the real-time session. Local calls write a
 * start-or-cancel flag, or a bet amount and action, into a shared byte buffer and send it.
 * Incoming packets are decoded in OnReadGameSparksStream and applied to the opponent state fields
 * through pooled BettingCommand objects. Two coroutines poll those fields each frame until the
 * opponent decides or acts, copy the outcome into a caller-supplied holder and reset the field for
 * the next wait. CancelBetting aborts either wait, and ResetBetting returns all state to undecided
 * before a new round.
 */
using System;
using System.IO;
using System.Collections;
using GameSparks.RT;
using UnityEngine;

public class NetworkBetting : MonoBehaviour
{
    /// <summary>
    /// Set by executed StartBetting commands and awaited by
    /// WaitForOpponentRematchDecisionViaGameSparks; Undecided means still waiting.
    /// </summary>
    private eOpponentDecision OpponentDecision;
    /// <summary>
    /// None means no opponent action yet; GetOpponentBetActionViaGameSparks consumes a value by
    /// resetting it to None.
    /// </summary>
    private eOpponentBetAction OpponentBetAction;
    private int OpponentBetAmount;
    /// <summary>
    /// Makes either waiting coroutine stop on its next frame without filling its result.
    /// </summary>
    private bool CancelBetting;

    private Pool<BettingCommand> CommandPool;

    private byte[] WriteBytes;
    private byte[] ReadBytes;

    /// <summary>
    /// Carries one decoded packet. Execute applies it to the owner and then frees itself to the
    /// pool, so a command must not be touched after Execute.
    /// </summary>
    class BettingCommand : IPoolable
    {
        public BettingCommand()
        { }

        private NetworkBetting Owner = null;
        private Pool<BettingCommand> Pool = null;
        private int OpCode = 0;
        private int Value = 0;
        private eOpponentBetAction BetAction = eOpponentBetAction.None;
        private eOpponentDecision StartBetDecision = eOpponentDecision.Undecided;

        public void Assign(NetworkBetting owner, Pool<BettingCommand> pool, int opCode, int value, eOpponentBetAction betAction, eOpponentDecision startBetDecision  )
        {
            Owner = owner;
            Pool = pool;
            OpCode = opCode;
            Value = value;
            BetAction = betAction;
            StartBetDecision = startBetDecision;
        }

        public void Execute()
        {
            if (Owner != null)
            {
                if (OpCode == NetworkCommands.Betting.StartBetting.Code)
                {
                    Owner.OpponentDecision = StartBetDecision;
                }
                else if (OpCode == NetworkCommands.Betting.BetAction.Code)
                {
                    Owner.OpponentBetAction = BetAction;
                    Owner.OpponentBetAmount = Value;

                    // A Match resets the decision to Undecided, so a later rematch wait blocks
                    // until a fresh StartBetting packet arrives.
                    if (Owner.OpponentBetAction == eOpponentBetAction.Match)
                    {
                        Owner.OpponentDecision = eOpponentDecision.Undecided;
                    }
                }
                else
                {
                    Debug.LogError(Topic.Betting, "Unrecognised Betting opCode {0} in Command Execute", OpCode);
                }
            }
            else
            {
                Debug.LogError(Topic.Betting, "BettingCommand Owner is null");
            }

            if ( Pool != null)
            {
                Pool.Free(this);
            }
            else
            {
                Debug.LogError(Topic.Betting, "BettingCommand Pool is null");
            }
        }

        /// <summary>
        /// Resets every field to its default so a reused command carries nothing from a previous
        /// use.
        /// </summary>
        public void OnAllocate()
        {
            Owner = null;
            Pool = null;
            OpCode = 0;
            Value = 0;
            BetAction = eOpponentBetAction.None;
            StartBetDecision = eOpponentDecision.Undecided;
        }
    }

    void Awake()
    {
        CommandPool = new Pool<BettingCommand>();
        // Fifty commands are created up front; since GetBettingCommandForMainThread frees each
        // right after Execute, one at a time is in use.
        CommandPool.Preallocate(50, "Betting");

        WriteBytes = new byte[128];
        ReadBytes = new byte[128];
    }

    public void InvokeBetAction(eOpponentBetAction action, long localPotContribution = 0)
    {
        uint offSet = 0;
        System.Array.Clear(WriteBytes, 0, WriteBytes.Length );

        // The amount goes first and the action second, the order the reader decodes; an amount
        // outside int range does not survive the cast.
        BytesConverter.ToBytes.Convert( WriteBytes, offSet, (int)localPotContribution );
        offSet += NetworkCommands.Betting.BetAction.DataSizes[0];
        BytesConverter.ToBytes.Convert( WriteBytes, offSet, (int)action );

        GSRTHelper.SendCustomGSRTMessage(Topic.Betting, WriteBytes, NetworkCommands.Betting.BetAction.Code, NetworkCommands.Betting.BetAction.Readable, NetworkCommands.Betting.BetAction.DataSizes);
    }

    /// <summary>
    /// Puts state back to no cancel, no action and Undecided before a new round.
    /// </summary>
    public void ResetBetting()
    {
        CancelBetting = false;
        OpponentBetAction = eOpponentBetAction.None;
        ChangeOpponentDecisionState(eOpponentDecision.Undecided);
    }

    public void StartBettingViaGameSparks()
    {
        uint offSet = 0;
        System.Array.Clear(WriteBytes, 0, WriteBytes.Length );

        BytesConverter.ToBytes.Convert( WriteBytes, offSet, true ); // Start Betting is Yes

        GSRTHelper.SendCustomGSRTMessage(Topic.Betting, WriteBytes, NetworkCommands.Betting.StartBetting.Code, NetworkCommands.Betting.StartBetting.Readable, NetworkCommands.Betting.StartBetting.DataSizes);
    }

    public void CancelBettingViaGameSparks()
    {
        // Local state is cleared before the bot check, so cancelling works against a bot too and
        // any waiting coroutine exits on its next frame.
        CancelBetting = true;
        ChangeOpponentDecisionState(eOpponentDecision.Undecided);
        OpponentBetAction = eOpponentBetAction.None;

        // ignore network features when playing against a pseudo opponent
        if (NetworkManager.IsOpponentBot())
        {
            return;
        }

        uint offSet = 0;
        System.Array.Clear(WriteBytes, 0, WriteBytes.Length );

        BytesConverter.ToBytes.Convert( WriteBytes, offSet, false ); // Start Betting is No

        GSRTHelper.SendCustomGSRTMessage(Topic.Betting, WriteBytes, NetworkCommands.Betting.StartBetting.Code, NetworkCommands.Betting.StartBetting.Readable, NetworkCommands.Betting.StartBetting.DataSizes);
    }

    /// <summary>
    /// Clears CancelBetting on entry, so a cancel made before the call is ignored, then polls once
    /// per frame. A cancel leaves the result untouched; a Declined result is copied out and the
    /// state reset to Undecided.
    /// </summary>
    public IEnumerator WaitForOpponentRematchDecisionViaGameSparks(StartBettingResults startBettingResults)
    {
        CancelBetting = false;
        while (OpponentDecision == eOpponentDecision.Undecided)
        {
            if (CancelBetting)
            {
                yield break;
            }
            yield return null;
        }

        startBettingResults.Result = OpponentDecision;
        if (OpponentDecision == eOpponentDecision.Declined)
        {
            ChangeOpponentDecisionState(eOpponentDecision.Undecided);   // wait for another decision if the player re-matches 
        }
    }

    /// <summary>
    /// Does not clear CancelBetting on entry, so a standing cancel ends it at once. The action is
    /// read once, then reset to None so the next wait needs a new packet.
    /// </summary>
    public IEnumerator GetOpponentBetActionViaGameSparks(OpponentBetActionResult opponentAction)
    {
        while (OpponentBetAction == eOpponentBetAction.None)
        {
            if (CancelBetting)
            {
                yield break;
            }
            yield return null;
        }

        opponentAction.Action = OpponentBetAction;
        opponentAction.Amount = OpponentBetAmount;

        OpponentBetAction = eOpponentBetAction.None;
    }

    public void OnReadGameSparksStream(int opCode, int sender, System.IO.Stream stream, int length)
    {
        // Cleared first so bytes from an earlier, longer packet cannot leak into this decode.
        System.Array.Clear(ReadBytes, 0, ReadBytes.Length );

        if (opCode == NetworkCommands.Betting.StartBetting.Code)
        {
            if ( !GSRTHelper.ReadBytesFromStreamAndValidate( ReadBytes, NetworkCommands.Betting.StartBetting.DataSizes, stream, length ) )
            {
                return;
            }

            bool startBetting = BytesConverter.FromBytes.ToBool( ReadBytes, 0 );

            // true becomes Accepted and false Declined; the StartBetting packet holds only this
            // flag.
            eOpponentDecision decision = (startBetting == true) ? eOpponentDecision.Accepted : eOpponentDecision.Declined;
            GetBettingCommandForMainThread(opCode, 0, eOpponentBetAction.None, decision);
        }
        else if (opCode == NetworkCommands.Betting.BetAction.Code)
        {
            if ( !GSRTHelper.ReadBytesFromStreamAndValidate( ReadBytes, NetworkCommands.Betting.BetAction.DataSizes, stream, length ) )
            {
                return;
            }

            uint offSet = 0;
            int amount = BytesConverter.FromBytes.ToInt( ReadBytes, offSet );
            offSet += NetworkCommands.Betting.BetAction.DataSizes[0];
            // The integer is cast to the enum without checking, so an unknown value passes through
            // as a raw number.
            eOpponentBetAction opponentBetAction = (eOpponentBetAction)BytesConverter.FromBytes.ToInt( ReadBytes, offSet );
            GetBettingCommandForMainThread(opCode, amount, opponentBetAction, eOpponentDecision.Undecided);
        }
        else
        {
            Debug.LogError(Topic.Betting, "Unrecognised Betting opCode {0} in Command Execute", opCode);
        }
    }

    private void ChangeOpponentDecisionState(eOpponentDecision decision)
    {
        OpponentDecision = decision;
    }

    /// <summary>
    /// The command is executed at once on the thread that delivered the packet, so the state fields
    /// change inside OnReadGameSparksStream.
    /// </summary>
    void GetBettingCommandForMainThread(int opCode, int value, eOpponentBetAction betAction, eOpponentDecision decision)
    {
        BettingCommand command = CommandPool.Alloc();
        command.Assign(this, CommandPool, opCode, value, betAction, decision);
        command.Execute();
    }
}
