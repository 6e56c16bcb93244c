using Verse;

namespace MedTimes
{
	public class CompCeilingHanger : ThingComp
	{
		public override void CompTickRare()
		{
			base.CompTickRare();
			// Nothing holds the thing up once the roof over its cell is gone, so it falls.
			if (parent.Spawned && !parent.Position.Roofed(parent.Map))
			{
				parent.Destroy(DestroyMode.Vanish);
			}
		}
	}
}
