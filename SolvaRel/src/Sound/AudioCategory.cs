#region Using directives
using System.Xml.Serialization;

using SolvaRel.Collections;
using SolvaRel.Utility;

#endregion

namespace SolvaRel.Sound
{
    /// <summary>
    /// Represents category of audio resources (particular sound effects/musics).
    /// </summary>
    public class AudioCategory
    {
        /// <summary>
        /// Helper class for AudioCategory.SubCategories.
        /// </summary>
        public class CategoryTable: ObservableDictionary<string, AudioCategory>
        {
            /// <summary>
            /// Owner AudioCategory for which items in this dictionary are subcategories.
            /// </summary>
            public readonly AudioCategory Owner;
            
            /// <summary>
            /// <inheritdoc />
            /// </summary>
            internal CategoryTable(AudioCategory owner)
            {
                Owner = owner;
                // A typed view of the underlying Dictionary is kept so that Pause, Stop and the
                // other recursions can enumerate it with the struct enumerator and avoid
                // allocations.
                CachedDictionary = Dictionary as System.Collections.Generic.Dictionary<string, AudioCategory>;
            }

            // We override On* methods so that appropriate parent changes
            // are propagated.

            /// <summary>
            /// <inheritdoc />
            /// </summary>
            protected override void OnAdd(System.Collections.Generic.KeyValuePair<string, AudioCategory> item)
            {
                // The parent is set before the base call, so an add of a category that already has
                // a parent throws before the dictionary or its observers change.
                OnAddCategory(item.Value);
                base.OnAdd(item);
            }

            /// <summary>
            /// <inheritdoc />
            /// </summary>
            protected override void OnRemove(System.Collections.Generic.KeyValuePair<string, AudioCategory> item)
            {
                OnRemoveCategory(item.Value);
                base.OnRemove(item);
            }

            /// <summary>
            /// <inheritdoc />
            /// </summary>
            protected override void OnReplace(System.Collections.Generic.KeyValuePair<string, AudioCategory> newItem,
                                              System.Collections.Generic.KeyValuePair<string, AudioCategory> oldItem)
            {
                // The new category is attached before the old one is detached. Replacing an entry
                // with the same instance therefore throws, because its Parent is still set.
                OnAddCategory(newItem.Value);
                OnRemoveCategory(oldItem.Value);
                base.OnReplace(newItem, oldItem);
            }

            /// <summary>
            /// <inheritdoc />
            /// </summary>
            protected override void OnReset()
            {
                // Parents are cleared while the entries are still present, before the base reset
                // empties them.
                foreach(var category in Dictionary.Values)
                {
                    OnRemoveCategory(category);
                }

                base.OnReset();
            }

            /// <summary>
            /// Called when adding a subcategory.
            /// </summary>
            /// <param name="audioCategory">Subcategory being added.</param>
            private void OnAddCategory(AudioCategory audioCategory)
            {
                // A category can belong to only one table at a time, which keeps the parent chain
                // a tree. Cycles are not checked here.
                Throw.InvalidOperation.If(audioCategory.Parent != null, 
                                          "Trying to add a category which is already a subcategory!");

                // Setting Parent goes through ChangeVolumeProperty, which pushes the new combined
                // volume and mute state to this subtree's cues.
                audioCategory.Parent = Owner;
            }

            /// <summary>
            /// Called when removing a subcategory.
            /// </summary>
            /// <param name="audioCategory">Subcategory being removed.</param>
            private void OnRemoveCategory(AudioCategory audioCategory)
            {
                audioCategory.Parent = null;
            }

            /// <summary>
            /// <see cref="ObservableDictionary&lt;TKey, TValue&gt;.CachedDictionary"/>
            /// </summary>
            internal System.Collections.Generic.Dictionary<string, AudioCategory> CachedDictionary { get; private set; }
        }

        /// <summary>
        /// <see cref="ObservableDictionary&lt;TKey, TValue&gt;"/>
        /// </summary>
        public readonly CategoryTable SubCategories;

        /// <summary>
        /// List containing associated SoundCue's.
        /// </summary>
        private readonly QuickList<SoundCue> soundCues = new QuickList<SoundCue>();
  	    

        /// <summary>
        /// Parent AudioCategory (if any).
        /// </summary>
        private AudioCategory parent;

        /// <summary>
        /// Is this AudioCategory muted?
        /// </summary>
        private bool muted;

        /// <summary>
        /// Represents how Volume (our volume level) and Parent.Volume (parent's volume level) are to be combined (if necessary).
        ///
        /// Meaning of enum values is described by their documentation.
        /// </summary>
        private VolumeUsage parentVolumeUsage;

        /// <summary>
  	    /// Volume level of the AudioCategory. Must be between 0 and 1.
  	    /// </summary>
  	    private float volume = 1.0f;

        /// <summary>
  	    /// Initializes a new instance of the <see cref="SolvaRel.Sound.AudioCategory"/> class.
  	    /// </summary>
        public AudioCategory()
        {
            SubCategories = new CategoryTable(this);
        }

        /// <summary>
        /// Pauses all associated SoundCues.
        /// </summary>
        public void Pause()
        {
            foreach (var cue in soundCues)
            {
                cue.Pause();
            }

            foreach (var category in SubCategories.CachedDictionary.Values)
            {
                category.Pause();
            }
        }
        
        /// <summary>
        /// Resumes all associated SoundCues.
        /// </summary>
        public void Resume()
        {
            foreach (var cue in soundCues)
            {
                cue.Resume();
            }
            
            foreach (var category in SubCategories.CachedDictionary.Values)
            {
                category.Resume();
            }
        }
        
        /// <summary>
        /// Stops all associated SoundCues.
        /// </summary>
        /// <param name="immediate">Should sounds stop immediately?</param>
        public void Stop(bool immediate = true)
  	    {
  	        foreach (var cue in soundCues)
  	        {
  	            cue.Stop(immediate);
  	        }
  	        
            foreach (var category in SubCategories.CachedDictionary.Values)
            {
                category.Stop(immediate);
            }
  	    }
  	    
        /// <summary>
        /// Clears AudioCategory, removing all associated SoundCues.
        /// </summary>
        public void Clear()
        {
            foreach (var cue in soundCues)
            {
                // The link is cleared before the cue is returned for reuse, so a recycled cue
                // keeps no reference to this category.
                cue.AudioCategory = null;
                AudioSystem.ReuseSoundCue(cue);
            }

  	        soundCues.Clear();

  	        foreach (var category in SubCategories.CachedDictionary.Values)
  	        {
  	            category.Clear();
  	        }
  	    }
  	    
        /// <summary>
        /// Mutes associated SoundCues.
        /// </summary>
        public void Mute()
        {
            Muted = true;
        }

        /// <summary>
        /// UnMutes associated SoundCues.
        /// </summary>
        public void UnMute()
        {
            Muted = false;
        }
        
        /// <summary>
        /// UnMutes associated SoundCues if they were muted or mutes them otherwise.
        /// </summary>
        public void ToggleMute()
        {
            Muted = !Muted;
        }

        /// <summary>
        /// Tests whether category is a (non-direct) parent of this category.
        /// </summary>
        public bool IsParent(AudioCategory audioCategory)
        {
            if (Parent == audioCategory) { return true; }

            // Walks the whole ancestor chain, so a direct parent also counts. A null argument
            // returns true only when there is no parent.
            return HasParent && Parent.IsParent(audioCategory);
        }

  	    /// <summary>
  	    /// Associates a SoundCue with us.
  	    /// </summary>
  	    /// <param name="cue">SoundCue to associate with this AudioCategory.</param>
  	    internal void AddSoundCue(SoundCue cue)
  	    {
  	        soundCues.Add(cue);
  	        cue.AudioCategory = this;

  	        // A muted cue gets no volume change, and unmuting relies on OnVolumeChange later
  	        // calling AdjustVolume.
  	        if (CombinedMuted)
  	        {
  	            cue.Mute();
  	        }
  	        else
  	        {
  	            cue.AdjustVolume(CombinedVolume);
  	        }
  	    }

  	    /// <summary>
  	    /// Disassociates a SoundCue from us.
  	    /// </summary>
  	    /// <param name="cue">SoundCue to disassociate from this AudioCategory.</param>
  	    internal void RemoveSoundCue(SoundCue cue)
  	    {
  	        soundCues.Remove(cue);
            cue.AudioCategory = null;
  	    }

        /// <summary>
        /// Changes a volume property of this AudioCategory and propagates the change to sub-categories and sounds.
  	    /// No-op if new value equals current value.
        /// </summary>
        /// <param name="volumeProperty">Reference to stored value of the property to change.</param>
        /// <param name="newValue">New value to set to volumeProperty.</param>
        private void ChangeVolumeProperty<T>(ref T volumeProperty, T newValue)
        {
  	        // No change actually happening, ignore
  	        if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(volumeProperty, newValue)) return;

            volumeProperty = newValue;
            OnVolumeChange();
        }

        /// <summary>
        /// Called when CombinedVolume in chain such as this AudioCategory's parent may be changed.
        /// </summary>
        private void OnVolumeChange()
        {
  	        if (CombinedMuted)
  	        {
  	            foreach (var cue in soundCues)
  	            {
  	                cue.Mute();
  	            }
  	        }
  	        else
  	        {
                float newVolume = CombinedVolume;
  	            foreach (var cue in soundCues)
  	            {
  	                cue.AdjustVolume(newVolume);
  	            }
  	        }
            
            // Children recompute from the top, since their combined volume and mute state read
            // through Parent.
            foreach (var category in SubCategories.CachedDictionary.Values)
            {
                category.OnVolumeChange();
            }
        }

        /// <summary>
        /// Parent AudioCategory (if any).
        /// </summary>
        [XmlIgnore]
        public AudioCategory Parent
        {
            get { return parent; }
  	        private set { ChangeVolumeProperty(ref parent, value); }
        }

        /// <summary>
        /// Does this AudioCategory have a parent?
        /// </summary>
        public bool HasParent { get { return Parent != null; } }

        /// <summary>
        /// Gets the combined volume of this AudioCategory (the volume you'd get if our & all our parents volumes would be combined).
        /// </summary>
        public float CombinedVolume
        {
            get 
            { 
                // Computed on demand by recursion up the parent chain, e.g. 0.5 with Multiplier
                // under a parent whose combined volume is 0.8 gives 0.4. The chain depth sets the
                // cost.
                return HasParent
                        ? parentVolumeUsage.CombineVolumeLevels(Volume, Parent.CombinedVolume)
                        : Volume;
            }
        }

        /// <summary>
        /// Volume level of the AudioCategory. Must be between 0 and 1.
        /// </summary>
        public float Volume
        {
            get { return volume; }
            set
            {
                // The range is checked before the no-change test, so even an unchanged
                // out-of-range value throws.
                Throw.ArgumentOutOfRange.Inclusive(value, 0.0f, 1.0f, "Volume");
                
	            ChangeVolumeProperty(ref volume, value);
            }
        }

        /// <summary>
        /// Represents how Volume (our volume level) and Parent.Volume (parent's volume level) are to be combined (if necessary).
        ///
        /// Meaning of enum values is described by their documentation.
        /// </summary>
        public VolumeUsage ParentVolumeUsage
        {
            get { return parentVolumeUsage; }
            set { ChangeVolumeProperty(ref parentVolumeUsage, value); }
        }

        /// <summary>
        /// Is audio in this AudioCategory muted (combining our mute and our parents mute status)?
        /// </summary>
        public bool CombinedMuted { get { return Muted || ParentCombinedMuted; } }

        /// <summary>
        /// Is volume in this AudioCategory currently muted?
        /// 
        /// This does not factor in a possible change in parents volume if parents are muted.
        /// 
        /// For such a value use CombinedMuted.
        /// </summary>
        public bool Muted
        {
            get { return muted; }
  	        
  	        set
  	        {
  	            ChangeVolumeProperty(ref muted, value);
  	        }
        }

        /// <summary>
        /// Is the parent (or any of its parents) muted?
        /// 
        /// Does not consider whether we're muted (use CombinedMuted in this case) and returns false
        /// if we have no parent.
        /// </summary>
        private bool ParentCombinedMuted
        {
            get
            {
                if (!HasParent) { return false; }
                return Parent.CombinedMuted;
            }
        }
    }
}
