using RimWorld;
using Verse;

namespace MedTimes
{
	/// <summary>
	/// The defs, translation keys and numbers that the mod's code names; the DefOf classes are filled
	/// by the game from the defs of the same names.
	/// </summary>
	internal static class ResourceBank
	{
		[DefOf]
		public static class JobDefOf
		{
			public static JobDef ReadBook;
			public static JobDef ReadNote;
			public static JobDef ReadSkillBook;
			public static JobDef ReadSkillNote;
			public static JobDef RearmTrap;
			public static JobDef WorkAtQuarry;
		}

		[DefOf]
		public static class SoundDefOf
		{
			public static SoundDef BookPageFlips;
		}

		[DefOf]
		public static class StatDefOf
		{
			public static StatDef BookQualityFactor;
			public static StatDef BookChairSearchRadius;
		}

		[DefOf]
		public static class DesignationDefOf
		{
			public static DesignationDef Designtaion_RearmTrap;
		}

		[DefOf]
		public static class ThingDefOf
		{
			public static ThingDef MedTimes_MealCheese;
			public static ThingDef ChunkGranite;
		}

		/// <summary>
		/// Keys of the texts in Languages/English/Keyed.
		/// </summary>
		public static class Strings
		{
			public const string ContainsCheese = "MedTimes_ContainsCheese";
			public const string ContainsMilk = "MedTimes_ContainsMilk";
			public const string Coagulated = "MedTimes_Coagulated";
			public const string CoagulationProgress = "MedTimes_CoagulationProgress";
			public const string CheesePressOutOfIdealTemperature = "MedTimes_CheesePressOutOfIdealTemperature";
			public const string Temperature = "MedTimes_Temperature";
			public const string IdealCoagulationTemperature = "MedTimes_IdealCoagulationTemperature";
		}

		public static class Numbers
		{
			/// <summary>
			/// A note wears at most once in this many ticks.
			/// </summary>
			public const int TicksToDestroyScroll = 1250;

			public const float ChanceToDestroyScroll = 0.2f;
		}
	}
}
