/*
 * Wraps the SoundEffectInstance of a SoundWaveInstance as a playable cue. It stores its own
 * volume, pan, radius and positions, and recomputes the instance's volume and pan whenever one of
 * them changes. The effective volume is this cue's volume scaled by distance attenuation, then
 * combined with its audio category's volume, or zero when the category is muted. Update must be
 * called regularly, because it compares the recorded state with the live state to detect when
 * playback ended and raise OnStop. AudioCategory, SoundWave and SoundWaveInstance must be assigned
 * before playing or changing properties.
 */
using System;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace SolvaRel.Sound {
	public class SoundCue {
		private float volume;
		private float pan;
		private VolumeUsage categoryVolumeUsage;
		private bool autoPanning;
		private float radius;
		private Vector2 position;
		private Vector2 target;
		
		internal SoundCue() {
			Initialize();
		}
		
		internal void Initialize() {
			this.volume = 1f;
			this.pan = 0f;
			this.categoryVolumeUsage = VolumeUsage.Multiplier;
			this.autoPanning = false;
			// NaN means no radius: VolumeDistanceAttenuation returns 1 and AutoPan returns 0.
			this.radius = float.NaN;
			this.position = Vector2.Zero;
			this.target = Vector2.Zero;

			this.LastState = SoundState.Stopped;
			this.OnStop = null;
		}

		#region Update
			internal void Update() {
				// Any move from a non-stopped state to Stopped that Stop(immediate) did not
				// already record is reported with finished set to true.
				if (LastState != SoundState.Stopped && IsStopped) {
					FireOnStop(true);
				}
				UpdateLastState();
			}
		#endregion

		#region Controls
			public void Play(bool restart = false, bool looped = false) {
				switch (SoundEffectInstance.State) {
					case SoundState.Playing:
					case SoundState.Paused:
						if (restart) {
							// A different loop flag is handled by building a fresh instance rather
							// than stopping the current one.
							if (SoundWaveInstance.IsLooped != looped) {
								RecreateSoundWaveInstance();
							} else {
								SoundEffectInstance.Stop(true);
							}
							StartSoundWaveInstance(looped);
						} else {
							// Without restart, a paused cue continues and a playing cue is left as
							// it is.
							SoundEffectInstance.Resume();
						}
						break;
					case SoundState.Stopped:
						if (SoundWaveInstance.IsLooped != looped) {
							RecreateSoundWaveInstance();
						}
						StartSoundWaveInstance(looped);
						break;
				}
			}

			private void RecreateSoundWaveInstance() {
				SoundWaveInstance.Dispose();
				// The fresh instance does not carry the old settings, so the current combined
				// volume and pan are applied again.
				SoundWaveInstance = SoundWave.CreateInstance();
				SoundEffectInstance.Volume = CombinedVolume;
				SoundEffectInstance.Pan = AutoPan;
			}

			private void StartSoundWaveInstance(bool looped) {
				if (SoundWaveInstance.IsLooped != looped) {
					SoundWaveInstance.IsLooped = looped;
				}
				SoundEffectInstance.Play();
			}
			
			public void Pause() {
				SoundEffectInstance.Pause();
			}
			
			public void Resume() {
				if (IsPaused) {
					SoundEffectInstance.Resume();
				}
			}

			public void Stop(bool immediate = true) {
				// The state is read before stopping, because stopping changes it.
				bool isntStopped = !IsStopped;
				
				SoundEffectInstance.Stop(immediate);
				
				// A non-immediate stop may let the sound play out, so Update reports that end
				// later instead.
				if (isntStopped && immediate) {
					FireOnStop(false);
					// Recording Stopped here keeps Update from raising OnStop a second time.
					UpdateLastState();
				}
			}
		#endregion

		#region Events
			private void UpdateLastState() {
				LastState = SoundEffectInstance.State;
			}
			
			private void FireOnStop(bool finished) {
				if (OnStop != null) {
					OnStop(finished);
				}
			}
		#endregion

		#region Volume management
			internal void Mute() {
				// Only the instance is silenced and the stored volume stays. The next volume
				// change or AdjustVolume call overrides the mute.
				SoundEffectInstance.Volume = 0f;
			}
			
			internal void AdjustVolume(float categoryVolume) {
				SoundEffectInstance.Volume = CombineCategoryVolume(categoryVolume);
			}
			
			private float CombineCategoryVolume(float categoryVolume) {
				return CategoryVolumeUsage.CombineVolumeLevels(AttenuatedVolume, categoryVolume);
			}
		#endregion

		#region Change SoundProperty
			private void ChangeVolumeProperty<T>(ref T volumeProperty, T newValue) {
				ChangeSoundProperty(ref volumeProperty, newValue, true, false);
			}

			private void ChangePanProperty<T>(ref T volumeProperty, T newValue) {
				ChangeSoundProperty(ref volumeProperty, newValue, false, true);
			}

			private void ChangeSoundProperty<T>(ref T volumeProperty, T newValue, bool volume = true, bool pan = true) {
				// Unchanged values return early and leave the instance as it is. Radius, Position
				// and Target use the default flags, so they refresh both volume and pan.
				if (!volumeProperty.Equals(newValue)) {
					volumeProperty = newValue;
					if (volume) {
						SoundEffectInstance.Volume = CombinedVolume;
					}
					if (pan) {
						SoundEffectInstance.Pan = AutoPan;
					}
				}
			}
		#endregion

		#region Properties
			#region External access / Internal setup
				public AudioCategory AudioCategory { get; internal set; }
				public SoundWave SoundWave { get; internal set; }
				
				public SoundWaveInstance SoundWaveInstance { get; internal set; }
				private SoundEffectInstance SoundEffectInstance { get { return SoundWaveInstance.SoundEffectInstance; } }
			#endregion

			#region Sound state
				private SoundState LastState { get; set; }
				
				public bool IsPlaying { get { return SoundEffectInstance.State == SoundState.Playing; } }
				public bool IsPaused { get { return SoundEffectInstance.State == SoundState.Paused; } }
				public bool IsStopped { get { return SoundEffectInstance.State == SoundState.Stopped; } }

				/// <summary>
				/// Receives true when playback ended by itself or after a non-immediate stop, and
				/// false after an immediate Stop. Initialize clears it.
				/// </summary>
				public Action<bool> OnStop { get; set; }
			#endregion

			#region Volume
				public float Volume {
					get { return volume; }
					set {
						Throw.ArgumentOutOfRange.Inclusive(value, 0f, 1f, "Volume");
						
						ChangeVolumeProperty(ref volume, value);
					}
				}

				public float VolumeDistanceAttenuation {
					get {
						if (float.IsNaN(Radius)) {
							return 1f;
						} else {
							// Example: with Radius 10, Position (0,0) and Target (6,0), the
							// distance is 6, so 1 - 0.6 = 0.4. A target 10 or more away gives 0.
							return 1f - MathHelper.Clamp((Target - Position).Length() / Radius, 0f, 1f);
						}
					}
				}

				/// <summary>
				/// Example: Volume 0.5 with attenuation 0.4 gives 0.2.
				/// </summary>
				public float AttenuatedVolume { get { return Volume * VolumeDistanceAttenuation; } }
				public float CombinedVolume {
					get {
						// A muted category silences the cue whatever its own volume.
						if (AudioCategory.CombinedMuted) {
							return 0f;
						} else {
							return CombineCategoryVolume(AudioCategory.CombinedVolume);
						}
					}
				}

				public VolumeUsage CategoryVolumeUsage {
					get { return categoryVolumeUsage; }
					set {
						ChangeVolumeProperty(ref categoryVolumeUsage, value);
					}
				}
			#endregion

			#region Pan
				public bool AutoPanning {
					get { return autoPanning; }
					set {
						ChangePanProperty(ref autoPanning, value);
					}
				}

				public float AutoPan {
					get {
						if (AutoPanning) {
							if (float.IsNaN(Radius)) {
								return 0f;
							} else {
								// Only the horizontal offset counts. A target right of Position
								// pans right; (6,0) with Radius 10 gives 0.6.
								return MathHelper.Clamp((Target.X - Position.X) / Radius, -1f, 1f);
							}
						} else {
							// Manual pan applies only while AutoPanning is off.
							return Pan;
						}
					}
				}

				public float Pan {
					get { return pan; }
					set {
						Throw.ArgumentOutOfRange.Inclusive(value, -1f, 1f, "Pan");
						
						ChangePanProperty(ref pan, value);
					}
				}
			#endregion

			#region Radius / Positions
				public float Radius {
					get { return radius; }
					set {
						ChangeSoundProperty(ref radius, value);
					}
				}
				
				public Vector2 Position {
					get { return position; }
					set {
						ChangeSoundProperty(ref position, value);
					}
				}

				public Vector2 Target {
					get { return target; }
					set {
						ChangeSoundProperty(ref target, value);
					}
				}
			#endregion
		#endregion
	}
}
