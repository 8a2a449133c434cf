using System.Xml.Serialization;
using SolvaRel.Sound;
using SolvaRel.Utility;

namespace Overburdened
{
	/// <summary>
	/// The volume of one audio category in whole steps, plus its mute flag. Both are written
	/// through to the linked category; the category itself is not persisted.
	/// </summary>
	public class VolumeSettings
	{
		private AudioCategory category;
		private int volume;
		private bool muted;

		/// <summary>
		/// Used by the XML serializer: full volume over Settings.VolumeSteps steps.
		/// </summary>
		public VolumeSettings()
			: this(null, Settings.VolumeSteps, int.MaxValue)
		{
		}

		/// <summary>
		/// The volume is clamped to 0 .. steps - 1, so int.MaxValue gives full volume.
		/// </summary>
		public VolumeSettings(AudioCategory category, int steps, int volume)
		{
			Steps = steps;
			Volume = volume;
			Category = category;
		}

		[XmlIgnore]
		public AudioCategory Category
		{
			get
			{
				return category;
			}
			set
			{
				category = value;
				ApplyToCategory();
			}
		}

		/// <summary>
		/// Not persisted; the number of steps is set by the game.
		/// </summary>
		[XmlIgnore]
		public int Steps { get; private set; }

		public int Volume
		{
			get
			{
				return volume;
			}
			set
			{
				volume = value.Clamp(0, Steps - 1);
				ApplyToCategory();
			}
		}

		public bool Muted
		{
			get
			{
				return muted;
			}
			set
			{
				muted = value;
				ApplyToCategory();
			}
		}

		/// <summary>
		/// The step is mapped linearly onto the category's 0 .. 1 volume; with 11 steps, step 5
		/// gives 0.5.
		/// </summary>
		private void ApplyToCategory()
		{
			if (category != null)
			{
				category.Volume = volume / (float)(Steps - 1);
				category.Muted = muted;
			}
		}
	}
}
