// The GameSparks build stage is the same list as BuildSettingsName
global using eGSBuildStage = BuildSettingsName;
