/*
 * Implements a storage building that keeps accepted items inside its own deep-saved container
 * instead of on its cells. It registers itself as a haul destination while spawned, so haulers can
 * deliver to it. An item is accepted only if it passes both the user storage settings and the
 * container's capacity check. The contents are saved with the building, and they are dropped
 * nearby when the building is destroyed in any mode except Vanish.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using Verse;

namespace MedTimes
{
    internal class Building_ContainerShelf : Building, IThingHolder, IStoreSettingsParent, IHaulDestination
    {
        protected ThingStackOwner<Thing> innerContainer;
        private StorageSettings storageSettings;

        public bool StorageTabVisible => true;

        public bool Accepts(Thing thing)
        {
            if (!storageSettings.AllowedToAccept(thing))
            {
                return false;
            }
            if (!innerContainer.CanAcceptAnyOf(thing))
            {
                return false;
            }
            return true;
        }

        public Building_ContainerShelf()
        {
            // Created in the constructor so the container exists before ExposeData can replace it
            // when loading.
            innerContainer = new ThingStackOwner<Thing>(this, 20, LookMode.Deep);
        }

        public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            // Map is captured first because base.Destroy despawns the building, after which its
            // own Map is no longer available for dropping the contents.
            Map map = Map;
            base.Destroy(mode);

            if (mode != DestroyMode.Vanish)
            {
                innerContainer?.TryDropAll(Position, map, ThingPlaceMode.Near);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            // Hauling brings things only to registered haul destinations.
            map.haulDestinationManager.AddHaulDestination(this);
        }

        public override void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            // Unregistered before base.DeSpawn, while Map still refers to the map the shelf was
            // registered on.
            Map.haulDestinationManager.RemoveHaulDestination(this);
            base.DeSpawn(mode);
        }

        public override void PostMake()
        {
            base.PostMake();
            // Settings are only built here for newly made shelves; loaded shelves get theirs from
            // ExposeData.
            storageSettings = new StorageSettings(this);
            if (def.building.defaultStorageSettings != null)
            {
                storageSettings.CopyFrom(def.building.defaultStorageSettings);
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Deep.Look(ref innerContainer, "innerContainer", this);
            Scribe_Deep.Look(ref storageSettings, "storageSettings", this);
        }

        public void GetChildHolders(List<IThingHolder> outChildren)
        {
            ThingOwnerUtility.AppendThingHoldersFromThings(outChildren, GetDirectlyHeldThings());
        }

        public ThingOwner GetDirectlyHeldThings()
        {
            return innerContainer;
        }

        public StorageSettings GetParentStoreSettings()
        {
            // The def's fixed settings act as the parent that limits what the user settings can
            // allow.
            return def.building.fixedStorageSettings;
        }

        public StorageSettings GetStoreSettings()
        {
            return storageSettings;
        }

        /// <summary>
        /// Returns false without effect when the item is not held. Otherwise the item is dropped
        /// near the shelf and forbidden by default, so colonists leave it alone until it is
        /// unforbidden.
        /// </summary>
        public bool TryDrop(Thing item, bool forbid = true)
        {
            if (innerContainer.Contains(item))
            {
                innerContainer.TryDrop(item, ThingPlaceMode.Near, out Thing tmp);
                if (forbid)
                    tmp.SetForbidden(true);
                return true;
            }
            return false;
        }
    }
}
