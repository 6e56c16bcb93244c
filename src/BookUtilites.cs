using RimWorld;
using Verse;

namespace MedTimes
{
	internal static class BookUtilites
	{
		/// <summary>
		/// The xp the pawn would gain from reading the thing, as ReadTick gives it: its quality
		/// divided by the level of its skill plus one. A thing with no skill weighs its quality alone.
		/// </summary>
		public static float GetReadSourceWeight(Thing thing, Pawn pawn)
		{
			float quality = thing.GetStatValue(ResourceBank.StatDefOf.BookQualityFactor, true);
			SkillDef skill = thing.def.GetCompProperties<CompProperties_Book>()?.Skill;
			if (skill == null)
			{
				return quality;
			}
			return quality / (pawn.skills.GetSkill(skill).levelInt + 1);
		}
	}
}
