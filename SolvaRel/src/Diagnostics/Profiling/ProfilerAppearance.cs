using System.Collections.Generic;
using System.Text;
using SolvaRel.Assets;
using SolvaRel.Collections;
using SolvaRel.Graphics;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using static SolvaRel.Diagnostics.Profiling.ProfilerAppearance.ProfileAppearance;

namespace SolvaRel.Diagnostics.Profiling
{
	/// <summary>
	/// Describes the appearance of <see cref="Profiler"/>s, determining how they should be presented.
	/// </summary>
	public class ProfilerAppearance
	{
		/// <summary>
		/// Also used as the entry width of the frames-per-second and garbage collection graphs, so
		/// changing it changes those graphs as well as the spacing between profiles.
		/// </summary>
		public const int DefaultProfileDistance = 16;
		public const float DefaultProfileMaxWidth = 240f;

		/// <summary>
		/// Creates a profiler appearance with no settings.
		/// </summary>
		public ProfilerAppearance() : this(new ProfileAppearance(), new SerializableDictionary<string, ProfileAppearance>())
		{
		}

		/// <summary>
		/// Creates a new profiler appearance with the given missing <see cref="ProfileAppearance"/> (which is used whenever the profile isn't set in the specific profile appearances).
		/// </summary>
		/// <param name="profileAppearanceMissing">The missing <see cref="ProfileAppearance"/>.</param>
		public ProfilerAppearance(ProfileAppearance profileAppearanceMissing, SerializableDictionary<string, ProfileAppearance> profileAppearances)
		{
			// Goes through the property so the value is clamped to zero or more.
			ProfileMaxWidth = DefaultProfileMaxWidth;

			// Both setters reject null, so the lookups below can use these without checks.
			ProfileAppearanceMissing = profileAppearanceMissing;
			ProfileAppearances = profileAppearances;
		}

		/// <summary>
		/// Finds the appearance for the given profile.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <returns>The appearance.</returns>
		public ProfileAppearance FindAppearance(Profile profile)
		{
			ProfileAppearance foundProfileAppearance = null;

			// A profile without a name or without an entry falls back to the missing appearance,
			// so the result is never null.
			if (profile.Name == null || !ProfileAppearances.TryGetValue(profile.Name, out foundProfileAppearance))
				foundProfileAppearance = ProfileAppearanceMissing;

			return foundProfileAppearance;
		}

		/// <summary>
		/// Builds appearances for profiles named "FrameTime", "FramesPerSec" and "GC"; a profile
		/// only picks one up if its name matches the key exactly.
		/// </summary>
		public static ProfilerAppearance CreateDefaultProfilerTaskAppearance(Asset<SpriteFont> defaultFont = null)
		{
			ProfilerAppearance profilerAppearance = new ProfilerAppearance() { Font = defaultFont };

			// FrameTime
			ProfileAppearance profileAppearanceFrameTime = new ProfileAppearance()
			{
				Height = 200,
				HeightInMilliseconds = 16,
				MeasureTextBuilder = MeasureTextBuilderMillisecWithFPS
			};

			// With a height of 200 for 16 ms, each millisecond takes 12.5 units, so the 32 ms line
			// lies past the top of the graph.
			profileAppearanceFrameTime.MeasureLines.AddRange(new double[] { 1, 2, 4, 8, 16, 32 });

			GroupAppearance groupAppearanceUpdate = new GroupAppearance()
			{
				ColorDefault = Color.Gold
			};

			GroupAppearance groupAppearanceDraw = new GroupAppearance()
			{
				ColorDefault = Color.HotPink
			};

			// Group names must match "Update" and "Draw" exactly; other groups use the grey-free
			// missing group appearance, which is green by default.
			profileAppearanceFrameTime.GroupAppearances.Add("Update", groupAppearanceUpdate);
			profileAppearanceFrameTime.GroupAppearances.Add("Draw", groupAppearanceDraw);

			profilerAppearance.ProfileAppearances.Add("FrameTime", profileAppearanceFrameTime);

			// FramesPerSecond
			ProfileAppearance profileAppearanceFramesPerSec = new ProfileAppearance()
			{
				EntryWidth = DefaultProfileDistance,
				HeightInMilliseconds = 60
			};

			// The same millisecond scale is reused for frames per second, so a height of 60 puts
			// the 60 line at the top and the 30 line halfway.
			profileAppearanceFramesPerSec.MeasureLines.AddRange(new double[] { 30.0, 60.0 });

			profileAppearanceFramesPerSec.GroupAppearanceMissing.ColorDefault = Color.White.MakeTransparent(0.75f);

			profilerAppearance.ProfileAppearances.Add("FramesPerSec", profileAppearanceFramesPerSec);

			// GarbageCollection
			ProfileAppearance profileAppearanceGarbageCollection = new ProfileAppearance()
			{
				EntryWidth = DefaultProfileDistance,
				Height = 40,
				HeightInMilliseconds = 4,
				HeaderTextBuilder = HeaderTextBuilderNameOnly
			};

			profileAppearanceGarbageCollection.MeasureLines.AddRange(new double[] { 2, 4 });

			profileAppearanceGarbageCollection.GroupAppearanceMissing.ColorDefault = Color.DarkRed.MakeTransparent(0.75f);

			// The loop stops before MaxGeneration, so the highest generation has no entry of its
			// own and takes the dark red missing colour.
			for (int i = 0; i < System.GC.MaxGeneration; i++)
				profileAppearanceGarbageCollection.GroupAppearances.Add(i.ToString(), new GroupAppearance() { ColorDefault = GCProfilerTask.GetGenerationColor(i) });

			profilerAppearance.ProfileAppearances.Add("GC", profileAppearanceGarbageCollection);

			return profilerAppearance;
		}

		/// <summary>
		/// Gets or sets the missing <see cref="ProfileAppearance"/> (which is used whenever the profile isn't set in the specific profile appearances).
		/// </summary>
		public ProfileAppearance ProfileAppearanceMissing { get { return profileAppearanceMissing; } set { NonNullable.Set(ref profileAppearanceMissing, value); } }

		/// <summary>
		/// Gets the <see cref="ProfileAppearance"/>s.
		/// </summary>
		public SerializableDictionary<string, ProfileAppearance> ProfileAppearances { get { return profileAppearances; } set { NonNullable.Set(ref profileAppearances, value); } }

		/// <summary>
		/// Gets or sets the font.
		/// </summary>
		public Asset<SpriteFont> Font;

		/// <summary>
		/// Gets or sets the profile distance.
		/// The profile distance is the distance between neighbour profiles.
		/// </summary>
		public int ProfileDistance = DefaultProfileDistance;

		/// <summary>
		/// Gets or sets the profile maximum width.
		/// </summary>
		public float ProfileMaxWidth { get { return profileMaxWidth; } set { profileMaxWidth = value.Clamp(0, float.MaxValue); } }

		private ProfileAppearance profileAppearanceMissing;
		private SerializableDictionary<string, ProfileAppearance> profileAppearances;
		private float profileMaxWidth;

		/// <summary>
		/// Describes the appearance of <see cref="Profile"/>s, determining how they should be presented.
		/// </summary>
		public class ProfileAppearance
		{
			/// <summary>
			/// Defaults applied by the constructor; the setters clamp them, for example EntryWidth
			/// to at least 1 and HeightInMilliseconds to above zero.
			/// </summary>
			public const int DefaultEntryWidth = 4;
			public const int DefaultHeight = 100;
			public const double DefaultHeightInMilliseconds = 100;
			public const int DefaultMeasureTextDistance = 2;

			public static readonly Color DefaultColorBack = Color.Gray.MakeTransparent(0.5f);
			public static readonly Color DefaultColorText = Color.White;
			public static readonly Color DefaultColorMeasureLines = Color.LightGray;

			/// <summary>
			/// Creates a profile appearance with no settings.
			/// </summary>
			public ProfileAppearance() : this(new List<double>(), new GroupAppearance(), new SerializableDictionary<string, GroupAppearance>())
			{
			}

			/// <summary>
			/// Creates a profile appearance with receiving updated values.
			/// </summary>
			/// <param name="measureLines">The measure lines.</param>
			/// <param name="groupAppearanceMissing">The missing <see cref="GroupAppearance"/> (which is used whenever the group doesn't appear in the given group appearances).</param>
			/// <param name="groupAppearances">The <see cref="GroupAppearance"/>s, which are recommended for the measurements of the <see cref="Profile"/>.</param>
			public ProfileAppearance(List<double> measureLines, GroupAppearance groupAppearanceMissing, SerializableDictionary<string, GroupAppearance> groupAppearances)
			{
				// These assignments go through the clamping properties, so passing a null list or
				// group appearance throws here rather than at lookup.
				EntryWidth = DefaultEntryWidth;
				Height = DefaultHeight;
				HeightInMilliseconds = DefaultHeightInMilliseconds;
				MeasureLines = measureLines;
				MeasureTextDistance = DefaultMeasureTextDistance;

				GroupAppearanceMissing = groupAppearanceMissing;
				GroupAppearances = groupAppearances;
			}

			/// <summary>
			/// Finds the group appearance for the given group.
			/// </summary>
			/// <param name="group">The group.</param>
			/// <returns>The appearance.</returns>
			public GroupAppearance FindAppearance(Profile.Group group)
			{
				GroupAppearance foundGroupAppearance = null;

				// An unnamed or unknown group gets GroupAppearanceMissing, so callers always
				// receive a group appearance.
				if (group.Name == null || !GroupAppearances.TryGetValue(group.Name, out foundGroupAppearance))
					foundGroupAppearance = GroupAppearanceMissing;

				return foundGroupAppearance;
			}

			/// <summary>
			/// Selects the font that this <see cref="ProfileAppearance"/> uses.
			/// If it doesn't have one, the default font will be used.
			/// </summary>
			public Asset<SpriteFont> SelectFont(ProfilerAppearance profilerAppearance)
			{
				// A font set on the profile wins over the profiler's font; both may be null.
				if (Font == null)
					return profilerAppearance.Font;
				return Font;
			}

			public static void HeaderTextBuilderNameOnly(StringBuilder b, Profile p, System.TimeSpan t)
			{
				// A null name appends nothing rather than failing.
				b.Append(p.Name ?? string.Empty);
			}

			public static void MeasureTextBuilderMillisecWithFPS(StringBuilder b, double t)
			{
				// Truncates rather than rounds, so 16.7 gives "16 ms (59 fps)" and 0.4 gives "0 ms
				// (2500 fps)".
				b.Append((int)t);
				b.Append(" ms");
				// Avoids dividing by zero on the zero line, which shows only "0 ms".
				if (t != 0)
				{
					b.Append(" (");
					b.Append((int)(1000.0 / t));
					b.Append(" fps)");
				}
			}

			/// <summary>
			/// Gets or sets the width of a measurement entry.
			/// </summary>
			public int EntryWidth { get { return entryWidth; } set { entryWidth = value.Clamp(1, int.MaxValue); } }

			/// <summary>
			/// Gets or sets the height of a measurement entry.
			/// </summary>
			public int Height { get { return height; } set { height = value.Clamp(0, int.MaxValue); } }

			/// <summary>
			/// Gets or sets the height in milli-seconds.
			/// </summary>
			public double HeightInMilliseconds { get { return heightInMilliseconds; } set { heightInMilliseconds = value.Clamp(double.Epsilon, double.MaxValue); } }

			/// <summary>
			/// Gets or sets the header text builder.
			/// </summary>
			/// <remarks>
			/// The first string builder is used to append the name, the second profile is just the data, the fist <see cref="System.TimeSpan"/> is used as the time.
			/// </remarks>
			public System.Action<StringBuilder, Profile, System.TimeSpan> HeaderTextBuilder { get; set; }

			/// <summary>
			/// Gets or sets the measure lines.
			/// </summary>
			public List<double> MeasureLines { get { return measureLines; } set { NonNullable.Set(ref measureLines, value); } }

			/// <summary>
			/// Gets or sets the measure text builder.
			/// </summary>
			/// <remarks>
			/// The first string builder is used to append the name, the second <see cref="double"/> is used as the time.
			/// </remarks>
			public System.Action<StringBuilder, double> MeasureTextBuilder { get; set; }

			/// <summary>
			/// Gets or sets the distance between the measure lines and the measure texts.
			/// </summary>
			public int MeasureTextDistance { get; set; }

			/// <summary>
			/// Gets or sets the missing <see cref="GroupAppearance"/> (which is used whenever the group doesn't appear in the given group appearances).
			/// </summary>
			public GroupAppearance GroupAppearanceMissing { get { return groupAppearanceMissing; } set { NonNullable.Set(ref groupAppearanceMissing, value); } }

			/// <summary>
			/// Gets the <see cref="GroupAppearance"/>s, which are recommended for the measurements of the <see cref="Profile"/>.
			/// </summary>
			public SerializableDictionary<string, GroupAppearance> GroupAppearances { get { return groupAppearances; } set { NonNullable.Set(ref groupAppearances, value); } }

			public Color ColorBack = DefaultColorBack;
			public Color ColorText = DefaultColorText;
			public Color ColorMeasureLines = DefaultColorMeasureLines;

			/// <summary>
			/// Gets or sets the font.
			/// </summary>
			public Asset<SpriteFont> Font;

			private int entryWidth;
			private int height;
			private double heightInMilliseconds;
			private List<double> measureLines;
			private GroupAppearance groupAppearanceMissing;
			private SerializableDictionary<string, GroupAppearance> groupAppearances;

			/// <summary>
			/// Describes the appearance of <see cref="Profile.Group"/>s, determining how they should be presented.
			/// </summary>
			public class GroupAppearance
			{
				public static readonly Color DefaultColorDefault = Color.Green;
				public static readonly Color DefaultColorMissing = Color.Red;

				/// <summary>
				/// Creates a group appearance with no settings.
				/// </summary>
				public GroupAppearance() : this(new SerializableDictionary<string, Color>())
				{
				}

				/// <summary>
				/// Creates a new group appearance.
				/// </summary>
				/// <param name="colorMeasurements">The <see cref="Color"/>s for the <see cref="Profile.Group.Measurement"/>s.</param>
				public GroupAppearance(SerializableDictionary<string, Color> colorMeasurements)
				{
					ColorMeasurements = colorMeasurements;
				}

				/// <summary>
				/// Finds the color for the given measurement.
				/// </summary>
				/// <param name="measurement">The measurement.</param>
				/// <returns>The color.</returns>
				public Color FindColor(Profile.Group.Measurement measurement)
				{
					// A measurement without a name gets ColorDefault, while a named one missing
					// from the dictionary gets ColorMissing, so unlisted names show red by
					// default.
					Color foundColor;

					if (measurement.Name == null)
						foundColor = ColorDefault;
					else if (!ColorMeasurements.TryGetValue(measurement.Name, out foundColor))
						foundColor = ColorMissing;

					return foundColor;
				}

				/// <summary>
				/// Gets the <see cref="Color"/>s for the <see cref="Profile.Group.Measurement"/>s.
				/// </summary>
				public SerializableDictionary<string, Color> ColorMeasurements { get { return colorMeasurements; } set { NonNullable.Set(ref colorMeasurements, value); } }

				public Color ColorDefault = DefaultColorDefault;
				public Color ColorMissing = DefaultColorMissing;

				private SerializableDictionary<string, Color> colorMeasurements;
			}
		}
	}
}
