/*
 * Lists rank objective kinds with explicit values 0 to 22, so a value stays the same if members
 * are reordered or new members are inserted.
 */
using UnityEngine;

public enum eRankObjectiveType
{
    AchieveEventGoal = 0,
    EarnCash = 1,
    EarnGold = 2,
    EnterFinal = 3,
    EnterMainEvent = 4,
    EnterQualifier = 5,
    EnterQuickfire = 6,
    ExpediteDelivery = 7,
    InstallUpgrade = 8,
    OwnCar = 9,
    PlaceBet = 10,
    PositionInEvent = 11,
    Race = 12,
    RacePerformance = 13,
    RacePerformanceStreak = 14,
    RaceWithEdge = 15,
    SpendCash = 16,
    TakePhoto = 17,
    WinRace = 18,
    WinStreak = 19,
    Rematch = 20,
    LearnToDrift = 21,
    BeatRocky = 22
}
