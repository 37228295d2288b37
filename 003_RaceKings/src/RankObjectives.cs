using System;
using System.Linq;
using UnityEngine;
using GameSparks.Api.Responses;

/// <summary>
/// A base class that defines the data we receive from the server for what progress is required in order to complete a rank objective
/// </summary>
public class BaseRankObjective
{
	private const Topic LogTopic = Topic.RankSystem | Topic.ClientServerSync;

	public eRankObjectiveType Type						= eRankObjectiveType.EarnCash;
	public int Count									= 0;
	public string LocalisedText							= string.Empty;
	public string TextTag								= string.Empty;
	public string LocalisedFullDescription				= string.Empty;

	public string DescriptionTextTag											{ get { return TextTag + "_DESC"; } }

	public BaseRankObjective( eRankObjectiveType type, int count, string localisedText )
	{
		Type = type;
		Count = count;
		LocalisedText = localisedText;
	}

	public BaseRankObjective( eRankObjectiveType type, ServerRankObjective serverData, bool constructTag, bool constructLocalised )
	{
		Type = type;
		Count = serverData.Count;

		// Construct text tag
		if( constructTag == true )
		{
			bool plural = (Count > 1 && Type != eRankObjectiveType.SpendCash && Type != eRankObjectiveType.EarnCash && Type != eRankObjectiveType.WinStreak && Type != eRankObjectiveType.Rematch && Type != eRankObjectiveType.EarnGold);
			TextTag = string.Format( "TEXT_RANK_OBJECTIVE_{0}{1}", Type.ToString().ToUpperInvariant(), (plural == false ? string.Empty : "_PLURAL") );
		}

		// Construct localised text
		if( constructLocalised == true )
		{
			// Construct text
			if(		Type == eRankObjectiveType.SpendCash
				||	Type == eRankObjectiveType.EarnCash )
			{
				LocalisedText			= Language.Format( TextTag,			Currency.ScaleSoft( Count ) );
				LocalisedFullDescription= Language.Format( DescriptionTextTag,	Currency.ScaleSoft( Count ) );
			}
			else if( Type == eRankObjectiveType.EarnGold )
			{
				LocalisedText			= Language.Format( TextTag,			Currency.ScaleHard( Count ) );
				LocalisedFullDescription= Language.Format( DescriptionTextTag,	Currency.ScaleHard( Count ) );
			}
			else
			{
				LocalisedText			= Count <= 1 ? Language.Get( TextTag )					: Language.Format( TextTag,				Count );
				LocalisedFullDescription= Count <= 1 ? Language.Get( DescriptionTextTag )		: Language.Format( DescriptionTextTag,	Count );
			}
		}
	}

	public override string ToString()
	{
		return StringExtensions.Args( "{0}: {1}", Type.ToString(),LocalisedText );
	}

	protected static void Error( string format, params object[] args )
	{
		Debug.LogError( LogTopic, format, args );
	}
}


/// <summary>
/// A class to define a goal to race with a certain car
/// </summary>
public class RankOwnCarObjective : BaseRankObjective
{
	public CarPerformanceParams.CarClass Class;

	public RankOwnCarObjective( eRankObjectiveType type, ServerRankObjective serverData ) : base( type, serverData, true, false )
	{
		bool success = EnumUtils.TryParse<CarPerformanceParams.CarClass>( serverData.GoalTarget, out Class );
		if( success == false )
		{
			Error( "Failed to parse GoalTarget {0} for RankOwnCarObjective.Class to CarPerformanceParams.CarClass", serverData.GoalTarget );
			return;
		}

		// Construct the text
		LocalisedText				= Count <= 1 ? Language.Format( TextTag,			Class.ToString() ) : Language.Format( TextTag,			Count, Class.ToString() );
		LocalisedFullDescription	= Count <= 1 ? Language.Format( DescriptionTextTag,	Class.ToString() ) : Language.Format( DescriptionTextTag,	Count, Class.ToString() );
	}
}


/// <summary>
/// A class to define a goal to place a bet to race figher
/// </summary>
public class RankPlaceBetObjective : BaseRankObjective
{
	public int Bet = 25;

	public RankPlaceBetObjective( eRankObjectiveType type, ServerRankObjective serverData ) : base( type, serverData, true, false )
	{
		bool success = int.TryParse( serverData.GoalTarget, out Bet );
		if( success == false )
		{
			Error( "Failed to parse GoalTarget2 {0} for RankPlaceBetObjective.Bet to int", serverData.GoalTarget );
			return;
		}

		// Construct the text
		LocalisedText				= Language.Format( TextTag,			Currency.ScaleSoft( Bet ), Count );
		LocalisedFullDescription	= Language.Format( DescriptionTextTag,	Currency.ScaleSoft( Bet ), Count );
	}
}


public class RankRacePerformanceObjective : BaseRankObjective
{
	public eRankRacePerformanceType PerformanceType;

	public RankRacePerformanceObjective( eRankObjectiveType type, ServerRankObjective serverData ) : base( type, serverData, false, false )
	{
		bool success = EnumUtils.TryParse<eRankRacePerformanceType>( serverData.GoalTarget, out PerformanceType );
		if( success == false )
		{
			Error( "Failed to parse GoalTarget2 {0} for RankRacePerformanceObjective.PerformanceType to eRankRacePerformanceType", serverData.GoalTarget );
			return;
		}

		// Construct the text
		PlayerRank		rank			= ProfileManager.PlayerProfile.Rank;
		bool			firstDrift		= (PerformanceType == eRankRacePerformanceType.Drift) && (rank.Rank == 1 && rank.Stage == 1);
		if( firstDrift )
		{
			// Special case for the first drift. If we are doing a tutorial start race, need to really drift
			TextTag						= "TEXT_RANK_OBJECTIVE_RACEPERFORMANCE_FTUE_DRIFT_PLURAL";
		}
		else
		{
			TextTag						= string.Format( "TEXT_RANK_OBJECTIVE_{0}_{1}{2}", Type.ToString().ToUpperInvariant(), PerformanceType.ToString().ToUpperInvariant(), (Count <= 1 || type != eRankObjectiveType.RacePerformance) ? string.Empty : "_PLURAL" );
		}

		LocalisedText				= Language.Format( TextTag,			Count );
		LocalisedFullDescription	= Language.Format( DescriptionTextTag,	Count );
	}
}


public class RankRaceWithEdgeObjective : BaseRankObjective
{
	public int Edge = 0;

	public RankRaceWithEdgeObjective( eRankObjectiveType type, ServerRankObjective serverData ) : base( type, serverData, true, false )
	{
		bool success = int.TryParse( serverData.GoalTarget, out Edge );
		if( success == false )
		{
			Error( "Failed to parse GoalTarget2 {0} for RankRaceWithEdgeObjective.Edge to int", serverData.GoalTarget );
			return;
		}

		// Construct the text
		LocalisedText				= Count <= 1 ? Language.Format( TextTag,				Edge.ToString() ) : Language.Format( TextTag,			Count, Edge.ToString() );
		LocalisedFullDescription	= Count <= 1 ? Language.Format( DescriptionTextTag,	Edge.ToString() ) : Language.Format( DescriptionTextTag,	Count, Edge.ToString() );
	}
}


/// <summary>
/// A class to contain data relating to whether an event requires the player to achieve a certain position
/// </summary>
public class RankPositionInEventObjective : BaseRankObjective
{
	public string Tag;
	public int Position;

	public RankPositionInEventObjective( eRankObjectiveType type, ServerRankObjective serverData ) : base( type, serverData, true, false )
	{
		bool success = int.TryParse( serverData.GoalTarget, out Position );
		if( success == false )
		{
			Error( "Failed to parse GoalTarget2 {0} for RankPositionInEventObjective.Position to int", serverData.GoalTarget );
			return;
		}

		Tag = serverData.GoalTarget2 != null ? serverData.GoalTarget2.ToUpper() : null;
		if( string.IsNullOrEmpty( Tag ) ) { Tag = "ANY"; }

		// Find out what game mode we're looking for
		string eventModeText		= Language.Get( "TEXT_RANK_OBJECTIVE_EVENT_TAG_" + Tag );

		// Construct the text
		LocalisedText				= Language.Format( TextTag,			Position, eventModeText );
		LocalisedFullDescription	= Language.Format( DescriptionTextTag,	Position, eventModeText );
	}
}


/// <summary>
/// A class to contain the data relating to what rank objectives are required when the player 
/// completes events of this particular tagged mode (EventMode) 
/// The target tag is a string value rather than EventMode since non player facing events
/// already exist which don't explicitly have an event mode.
/// </summary>
public class AchieveGoalsInTaggedEventsObjective : BaseRankObjective
{
	public string Tag;

	public AchieveGoalsInTaggedEventsObjective( eRankObjectiveType type, ServerRankObjective serverData ) : base( type, serverData, false, false )
	{
		Tag = serverData.GoalTarget != null ? serverData.GoalTarget.ToUpper() : null;
		if( string.IsNullOrEmpty( Tag ) ) { Tag = "ANY"; }

		bool plural = Count > 1;
		TextTag = string.Format( "TEXT_RANK_OBJECTIVE_{0}_{1}{2}", type.ToString().ToUpperInvariant(), Tag, (plural == false ? string.Empty : "_PLURAL") );

		// Retrieve the event description. We default to the rank objective event name if no challenge has been set... normally ANY
		LocalisedText				= plural ? Language.Format( TextTag,				Count )	: Language.Get( TextTag );
		LocalisedFullDescription	= plural ? Language.Format( DescriptionTextTag,		Count )	: Language.Get( DescriptionTextTag );
	}
}


/// <summary>
/// A class to contain data relating to rank rewards
/// </summary>
public class RankPrize
{
	public string PrizeType;
	public string PrizeValue;
	public string PrizeClass;
	public string PrizeRarity;
	public int BlueprintOrProPackCount;
	public string ManufacturerName;
	public string LongName;
	public string VariantName;
}
