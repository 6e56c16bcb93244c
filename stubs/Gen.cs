// A plain stand-in of the game (RimWorld) and its engine, not the game: random numbers, maths, text and sound.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
	public static class Rand
	{
		static Random random = new Random();
		public static int Seed { set => random = new Random(value); }
		public static float Value => (float)random.NextDouble();
		/// <summary>From min up to, not including, max.</summary>
		public static int Range(int min, int max) => max <= min ? min : min + random.Next(max - min);
	}

	public static class GenCollection
	{
		public static T RandomElement<T>(this IEnumerable<T> source)
		{
			List<T> list = source.ToList();
			return list.Count == 0 ? default(T) : list[Rand.Range(0, list.Count)];
		}

		public static T RandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector)
		{
			source.TryRandomElementByWeight(weightSelector, out T result);
			return result;
		}

		/// <summary>Each element is picked with a chance in proportion to its weight; false when no weight is above zero.</summary>
		public static bool TryRandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector, out T result)
		{
			List<T> list = source.Where(e => weightSelector(e) > 0f).ToList();
			float roll = Rand.Value * list.Sum(weightSelector);
			result = list.FirstOrDefault(e => (roll -= weightSelector(e)) < 0f);
			if (result == null && list.Count > 0) result = list.Last();
			return list.Count > 0;
		}
	}

	public static class GenMath
	{
		public static float LerpDouble(float inFrom, float inTo, float outFrom, float outTo, float x) => outFrom + (outTo - outFrom) * (x - inFrom) / (inTo - inFrom);
		public static float WeightedAverage(float A, float weightA, float B, float weightB) => (A * weightA + B * weightB) / (weightA + weightB);
	}

	public static class GenText
	{
		public static string Translate(this string key, params object[] args) =>
			LanguageDatabase.keyed.TryGetValue(key, out string text) ? string.Format(text, args) : key;

		public static string ToStringPercent(this float f) => (f * 100f).ToString("F0") + "%";
		/// <summary>
		/// Always Celsius with a plain C suffix, while the game converts to the player's chosen
		/// temperature unit.
		/// </summary>
		public static string ToStringTemperature(this float celsius, string format = "F1") => celsius.ToString(format) + "C";
		public static string TrimEndNewlines(this string s) => s.TrimEnd('\r', '\n');

		public static string ToStringTicksToPeriod(this int numTicks)
		{
			int hours = numTicks / 2500;
			return hours >= 24 ? (numTicks / 60000f).ToString("0.0") + " days" : hours + " hours";
		}
	}
}

namespace Verse.Sound
{
	/// <summary>The stand-in plays no sound.</summary>
	public static class SoundStarter
	{
		public static void PlayOneShot(this SoundDef soundDef, TargetInfo info) { }
	}
}

namespace UnityEngine
{
	public static class Mathf
	{
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
	}
}
