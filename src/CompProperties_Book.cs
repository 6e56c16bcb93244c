/*
 * Component properties whose constructor sets CompBook as the component class and which carry a
 * SkillDef in Skill.
 */
using RimWorld;
using Verse;

namespace MedTimes
{

	public class CompProperties_Book : CompProperties
	{
		public CompProperties_Book()
		{
			this.compClass = typeof(CompBook);
		}

		public SkillDef Skill;
	}
}
