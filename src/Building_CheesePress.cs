/*
 * Implements a cheese press that holds up to 40 units of milk and slowly turns it into the same
 * number of cheese units. Milk comes in through AddMilk, which dilutes the current progress.
 * TickRare then advances progress at a rate scaled down in cold air until it reaches 1, which
 * marks the press as coagulated. TakeOutCheese turns the milk count into a cheese stack and clears
 * the press. A temperature-ruin signal from the ruinable comp also clears it.
 */
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Verse;

namespace MedTimes
{
    internal class Building_CheesePress : Building
    {
        public const int MaxCapacity = 40;

        private int milkCount;

        /// <summary>
        /// At the base rate, fermentation takes this many ticks.
        /// </summary>
        private const int BaseFermentationDuration = 420000;

        private float progressInt;

        /// <summary>
        /// Equals 1 / 420000, so progress goes from 0 to 1 in 420000 ticks when the speed factor is
        /// 1.
        /// </summary>
        private const float ProgressPerTick = 2.3809523E-06f;

        public const float MinIdealTemperature = 15f;

        private float ProgressPerTickAtCurrentTemp => ProgressPerTick * CurrentTempProgressSpeedFactor;

        /// <summary>
        /// Remaining progress divided by the current rate, rounded and clamped at zero. For
        /// example, at Progress 0.5 and factor 1 this gives 0.5 / (1/420000) = 210000 ticks.
        /// </summary>
        private int EstimatedTicksLeft => Mathf.Max(Mathf.RoundToInt((1f - Progress) / ProgressPerTickAtCurrentTemp), 0);
        private bool Empty => milkCount <= 0;

        public bool Coagulated => !Empty && Progress >= 1f;

        public float Progress
        {
            get
            {
                return progressInt;
            }
            set
            {
                if (value != progressInt)
                {
                    progressInt = value;
                }
            }
        }

        /// <summary>
        /// Reports no space once coagulated, so no more milk is added to finished cheese.
        /// </summary>
        public int SpaceLeftForMilk
        {
            get
            {
                if (Coagulated)
                {
                    return 0;
                }
                return MaxCapacity - milkCount;
            }
        }

        /// <summary>
        /// Below the comp's minimum safe temperature the speed factor is 0.1. Between that minimum
        /// and 15 degrees it rises linearly from 0.1 to 1, and it is 1 from 15 upwards. For
        /// example, with a minimum of 5, an air temperature of 10 gives 0.1 + 0.5 * 0.9 = 0.55.
        /// </summary>
        private float CurrentTempProgressSpeedFactor
        {
            get
            {
                CompProperties_TemperatureRuinable compProperties_TemperatureRuinable = def.GetCompProperties<CompProperties_TemperatureRuinable>();
                float ambientTemperature = AmbientTemperature;
                if (ambientTemperature < compProperties_TemperatureRuinable.minSafeTemperature)
                {
                    return 0.1f;
                }
                if (ambientTemperature < MinIdealTemperature)
                {
                    return GenMath.LerpDouble(compProperties_TemperatureRuinable.minSafeTemperature, MinIdealTemperature, 0.1f, 1f, ambientTemperature);
                }
                return 1f;
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref milkCount, "milkCount", 0);
            Scribe_Values.Look(ref progressInt, "progress", 0f);
        }

        public override void TickRare()
        {
            base.TickRare();
            if (!Empty)
            {
                // Progress only advances while milk is present and is capped at 1, the coagulated
                // threshold.
                Progress = Mathf.Min(Progress + GenTicks.TickRareInterval * ProgressPerTickAtCurrentTemp, 1f);
            }
        }

        public void AddMilk(int count)
        {
            // New milk resets the temperature ruin progress of the press
            this.GetComp<CompTemperatureRuinable>().Reset();
            // The ruin reset above runs before this check, so it happens even when nothing is
            // added.
            if (Coagulated)
            {
                Log.Warning("Tried to add milk to a full cheese press. Colonists should take the cheese first.");
                return;
            }
            int milkToAdd = Mathf.Min(count, MaxCapacity - milkCount);
            if (milkToAdd > 0)
            {
                // Blends the existing progress with zero, weighted by amount. For example, 20 milk
                // at 0.5 plus 20 new gives (0*20 + 0.5*20) / 40 = 0.25. When the press is empty,
                // progress becomes 0.
                Progress = GenMath.WeightedAverage(0f, milkToAdd, Progress, milkCount);
                milkCount += milkToAdd;
            }
        }

        protected override void ReceiveCompSignal(string signal)
        {
            if (signal == "RuinedByTemperature")
            {
                Reset();
            }
        }

        private void Reset()
        {
            milkCount = 0;
            Progress = 0f;
        }

        public void AddMilk(Thing milk)
        {
            // Clamps to the free capacity and destroys exactly the split-off amount, so any
            // surplus stays in the original stack.
            int milkToAdd = Mathf.Min(milk.stackCount, MaxCapacity - milkCount);
            if (milkToAdd > 0)
            {
                AddMilk(milkToAdd);
                milk.SplitOff(milkToAdd).Destroy();
            }
        }

        public override string GetInspectString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(base.GetInspectString());
            if (stringBuilder.Length != 0)
            {
                stringBuilder.AppendLine();
            }
            CompTemperatureRuinable comp = this.GetComp<CompTemperatureRuinable>();
            // The contents line is hidden once the comp reports ruin, but the progress lines below
            // depend only on the press being non-empty.
            if (!Empty && !comp.Ruined)
            {
                if (Coagulated)
                {
                    stringBuilder.AppendLine(ResourceBank.Strings.ContainsCheese.Translate(milkCount, MaxCapacity));
                }
                else
                {
                    stringBuilder.AppendLine(ResourceBank.Strings.ContainsMilk.Translate(milkCount, MaxCapacity));
                }
            }
            if (!Empty)
            {
                if (Coagulated)
                {
                    stringBuilder.AppendLine(ResourceBank.Strings.Coagulated.Translate());
                }
                else
                {
                    stringBuilder.AppendLine(ResourceBank.Strings.CoagulationProgress.Translate(Progress.ToStringPercent(), EstimatedTicksLeft.ToStringTicksToPeriod()));
                    if (CurrentTempProgressSpeedFactor != 1f)
                    {
                        stringBuilder.AppendLine(ResourceBank.Strings.CheesePressOutOfIdealTemperature.Translate(CurrentTempProgressSpeedFactor.ToStringPercent()));
                    }
                }
            }

            stringBuilder.AppendLine(ResourceBank.Strings.Temperature.Translate() + ": " + AmbientTemperature.ToStringTemperature("F0"));
            // The shown ideal range runs from MinIdealTemperature up to the comp's maximum safe
            // temperature.
            stringBuilder.AppendLine(ResourceBank.Strings.IdealCoagulationTemperature.Translate() + ": " + MinIdealTemperature.ToStringTemperature("F0") + " ~ " + comp.Props.maxSafeTemperature.ToStringTemperature("F0"));

            return stringBuilder.ToString().TrimEndNewlines();
        }

        public Thing TakeOutCheese()
        {
            if (!Coagulated)
            {
                Log.Warning("Tried to get cheese, but its not yet ready.");
                return null;
            }
            Thing cheese = ThingMaker.MakeThing(ResourceBank.ThingDefOf.MedTimes_MealCheese);
            // Each unit of milk yields one unit of cheese. The count is read before Reset zeroes
            // it, and the caller must place or carry the returned thing.
            cheese.stackCount = milkCount;
            Reset();
            return cheese;
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo gizmo in base.GetGizmos())
            {
                yield return gizmo;
            }
        }
    }
}
