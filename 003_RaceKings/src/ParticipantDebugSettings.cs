/*
 * Carries a host set and a client set of boolean debug switches that fake network faults in slam
 * races, and converts them to plain dictionaries and reads them back from GameSparks GSData. Each
 * static check returns false unless the current race is a slam and SlamManager.DebugSettings has
 * been assigned. It then picks the client or host set using NetworkManager.AreWeHost and requires
 * both the Use_Debug master switch and its own flag. Settings.Extract reflects over its public
 * fields, so only keys present in the data overwrite values.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using GameSparks.Core;

public class ParticipantDebugSettings {
    public Settings HostSettings;
    public Settings ClientSettings;

    /// <summary>
    /// Both sets start non-null with every flag false, so the static checks and ToDictionary can
    /// dereference them without null tests.
    /// </summary>
    public ParticipantDebugSettings() {
        HostSettings = new Settings();
        ClientSettings = new Settings();
    }

    /// <summary>
    /// Nests each set's own dictionary under the same key names that Extract looks for.
    /// </summary>
    public Dictionary<string, object> ToDictionary() {
        return new Dictionary<string, object> {
            {"HostSettings", HostSettings.ToDictionary()},
            {"ClientSettings", ClientSettings.ToDictionary()}
        };
    }

    /// <summary>
    /// A missing section leaves that set's current flags untouched, so repeated calls merge into
    /// the existing values rather than reset them.
    /// </summary>
    public void Extract( GSData data ) {
        if ( data.ContainsKey( "HostSettings" ) ) {
            HostSettings.Extract( data.GetGSData( "HostSettings" ) );
        }
        if ( data.ContainsKey( "ClientSettings" ) ) {
            ClientSettings.Extract( data.GetGSData( "ClientSettings" ) );
        }
    }

    public static bool DisconnectDuringClockSynch() {
        if ( !RaceEventManager.CurrentRaceEventBase.IsSlam ) {
            return false;
        }

        if ( SlamManager.DebugSettings == null ) {
            return false;
        }

        // A non-host reads ClientSettings and the host reads HostSettings, so each side of the
        // match can be given different faults.
        Settings settings = !NetworkManager.AreWeHost()
            ? SlamManager.DebugSettings.ClientSettings
            : SlamManager.DebugSettings.HostSettings;
        
        // Use_Debug gates every flag: with Use_Debug false and this flag true the result is still
        // false.
        return settings.Use_Debug && settings.Disconnect_During_Clock_Synch;
    }

    public static bool DisconnectOnStartLine() {
        if ( !RaceEventManager.CurrentRaceEventBase.IsSlam ) {
            return false;
        }

        if ( SlamManager.DebugSettings == null ) {
            return false;
        }

        Settings settings = !NetworkManager.AreWeHost()
            ? SlamManager.DebugSettings.ClientSettings
            : SlamManager.DebugSettings.HostSettings;

        return settings.Use_Debug && settings.Disconnect_On_Start_Line;
    }

    public static bool DisconnectDuringRace() {
        if ( !RaceEventManager.CurrentRaceEventBase.IsSlam ) {
            return false;
        }

        if ( SlamManager.DebugSettings == null ) {
            return false;
        }

        Settings settings = !NetworkManager.AreWeHost()
            ? SlamManager.DebugSettings.ClientSettings
            : SlamManager.DebugSettings.HostSettings;

        return settings.Use_Debug && settings.Disconnect_During_Race;
    }

    public static bool FalseStart() {
        // Unlike the other checks, this one also returns false when no current race event is set,
        // before IsSlam is read.
        if ( RaceEventManager.CurrentRaceEvent == null ) {
            return false;
        }
        if ( !RaceEventManager.CurrentRaceEventBase.IsSlam ) {
            return false;
        }

        if ( SlamManager.DebugSettings == null ) {
            return false;
        }

        Settings settings = !NetworkManager.AreWeHost()
            ? SlamManager.DebugSettings.ClientSettings
            : SlamManager.DebugSettings.HostSettings;

        return settings.Use_Debug && settings.False_Start;
    }

    public static bool StayOnStartLine() {
        if ( !RaceEventManager.CurrentRaceEventBase.IsSlam ) {
            return false;
        }

        if ( SlamManager.DebugSettings == null ) {
            return false;
        }

        Settings settings = !NetworkManager.AreWeHost()
            ? SlamManager.DebugSettings.ClientSettings
            : SlamManager.DebugSettings.HostSettings;

        return settings.Use_Debug && settings.Stay_On_Start_Line;
    }
	
	public class Settings {
        /// <summary>
        /// Master switch that every static check combines with its specific flag.
        /// </summary>
        public bool Use_Debug;
        public bool Disconnect_During_Clock_Synch;
        public bool Disconnect_On_Start_Line;
        public bool Disconnect_During_Race;
        public bool False_Start;
        public bool Stay_On_Start_Line;
        public bool Reconnect_After_Wait;

        /// <summary>
        /// Key strings match the field names exactly, which Extract relies on when it looks keys up
        /// by field name.
        /// </summary>
        public Dictionary<string, object> ToDictionary() {
            return new Dictionary<string, object> {
                {"Use_Debug", Use_Debug},
                {"Disconnect_During_Clock_Synch", Disconnect_During_Clock_Synch},
                {"Disconnect_On_Start_Line", Disconnect_On_Start_Line},
                {"Disconnect_During_Race", Disconnect_During_Race},
                {"False_Start", False_Start},
                {"Stay_On_Start_Line", Stay_On_Start_Line},
                {"Reconnect_After_Wait", Reconnect_After_Wait}
            };
        }

        public void Extract( GSData data ) {
            // GetFields returns this type's public fields, here the seven bools. Each one is named
            // in the switch below, and any other name falls to default and is ignored.
            string[] names = GetType().GetFields().Select(sfield => sfield.Name).ToArray();
            foreach (var fieldName in names) {
                // Absent keys keep the field's existing value.
                if ( !data.ContainsKey( fieldName ) ) {
                    continue;
                }

                switch ( fieldName ) {
					case "Use_Debug":
						// Stores true only when GetBoolean yields true; any other result stores
						// false.
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					case "Disconnect_During_Clock_Synch":
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					case "Disconnect_On_Start_Line":
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					case "Disconnect_During_Race":
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					case "False_Start":
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					case "Stay_On_Start_Line":
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					case "Reconnect_After_Wait":
						GetType().GetField(fieldName).SetValue(this, data.GetBoolean(fieldName) == true);
						break;

					default:
						break;
			    }
            }
        }
    }
}
