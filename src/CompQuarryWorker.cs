using RimWorld;
using Verse;

namespace MedTimes
{
	/// <summary>
	/// Collects the mining work done at a quarry; each WorkPerChunk of it leaves a stone chunk on
	/// the quarry's cell, which must be hauled away before mining goes on.
	/// </summary>
	public class CompQuarryWorker : ThingComp
	{
		public const float WorkPerChunk = 1000f;

		private float workDone;

		public bool CanMineNow()
		{
			return parent.Position.GetFirstItem(parent.Map) == null;
		}

		public void MineWorkDone(Pawn pawn)
		{
			workDone += pawn.GetStatValue(StatDefOf.MiningSpeed, true);
			if (workDone >= WorkPerChunk)
			{
				workDone -= WorkPerChunk;
				GenSpawn.Spawn(ThingMaker.MakeThing(ResourceBank.ThingDefOf.ChunkGranite), parent.Position, parent.Map);
			}
		}

		public override void PostExposeData()
		{
			base.PostExposeData();
			Scribe_Values.Look(ref workDone, "workDone", 0f);
		}
	}
}
