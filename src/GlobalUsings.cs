// The ProjectM.Database enums (SpecialEffectType, StatsConditionType, StatsBuffAddType, StatsPositionType) are used unqualified across the game.
global using ProjectM.Database;
