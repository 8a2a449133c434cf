#region Using Directives
using System;
using System.Linq;
using System.Collections.Generic;

using SolvaRel.Collections;
using SolvaRel.Utility;
using SolvaRel.Utility.Xml;
#endregion

namespace SolvaRel.Services
{
	/// <summary>
	/// Provides logic to track achievement progress.
	/// </summary>
	public class AchievementSystem: IList<Achievement>
	{
		#region Properties

        private List<Achievement> achievements = new List<Achievement>();
        
        /// <summary>
        /// Dictionary that stores achievement names to be unlocked for each event. This is quicker to process after any event 
        /// (key) is fired than iterating over all achievements.
        /// </summary>
        private MultiValueDictionary<string, Achievement> achievementEventMapping = 
            new MultiValueDictionary<string, Achievement>();

  	    /// <summary>
  	    /// Needed to see which time frames are active, modified by fired 
  	    /// events.
  	    /// </summary>
        private HashSet<string> timeFrames = new HashSet<string>();

        /// <summary>
  	    /// A list updated every time events are fired, to avoid excessive 
  	    /// garbage generation.
  	    /// </summary>
  	    private readonly List<Achievement> achievementsForEvent = new List<Achievement>();
  	    
		public Action AchievementsReset { get; set; }
		public Action<string, Achievement> AchievementUnlocked { get; set; }
  	    public Action<string, Achievement> AchievementProgressed { get; set; }
  	    public Action<string, Achievement> AchievementCounterReset { get; set; }

        public AchievementPersistencyManager PersistencyManager { get; private set; }
  	    public bool HasPersistencyManager { get { return PersistencyManager != null; } }
  	    #endregion

		#region Constructors

		public AchievementSystem(AchievementPersistencyManager persistencyManager = null)
		{
			PersistencyManager = persistencyManager;
			if (HasPersistencyManager) { PersistencyManager.System = this; }
		}

		#endregion
        
        #region IList<Achievement> interface implementation
        
        public int IndexOf(Achievement item)
        {
            return achievements.IndexOf(item);
        }

        public void Insert(int index, Achievement item)
        {
            Throw.ArgumentOutOfRange.Inclusive(index, 0, Count, "index");
            // Duplicates are ignored without error, so an achievement is never mapped twice for
            // its events.
            if (!Contains(item)) 
            { 
                achievements.Insert(index, item);
                MapAchievementForEvents(item);
            }
        }

        public void RemoveAt(int index)
        {
            Achievement toRemove = achievements[index];
            achievements.RemoveAt(index);
            UnmapAchievementFromEvents(toRemove);
        }

        public Achievement this[int index]
        {
            get { return achievements[index]; }
            set 
            {
                // Unlike List, index == Count passes this check, so the achievements[index] read
                // below then throws the list's own exception.
                Throw.ArgumentOutOfRange.Inclusive(index, 0, Count, "index");
                // Assigning an achievement that is already in the system, including at the same
                // index, does nothing.
                if (!Contains(value))
                {
                    UnmapAchievementFromEvents(achievements[index]);
                    achievements[index] = value;
                    MapAchievementForEvents(value);
                }
            }
        }
        
        /// <summary>
        /// Adds an achievement to this system.
        /// </summary>
        public void Add(Achievement item)
        {
            if (!Contains(item)) 
            { 
                achievements.Add(item);
                MapAchievementForEvents(item);
            }
        }
		
		/// <summary>
		/// Removes all achievements from this system.
		/// </summary>
		public void Clear()
		{
		    achievements.Clear();
		    // Active time frames are not cleared here.
		    achievementEventMapping.Clear();
		}
		
		public bool Contains(Achievement item)
		{
		    return achievements.Contains(item);
		}
		
		public void CopyTo(Achievement[] array, int arrayIndex)
		{
		    achievements.CopyTo(array, arrayIndex);
		}
		
		public bool Remove(Achievement item)
		{
		    if (achievements.Remove(item))
		    {
		        UnmapAchievementFromEvents(item);
		        return true;
		    }

		    return false;
        }
        
        /// <summary>
        /// Gets the number of elements contained in this achievement system.
        /// </summary>
        public int Count
		{
		    get { return achievements.Count; }
		}
		
		public bool IsReadOnly
		{
		    get { return false; }
		}

		
		public List<Achievement>.Enumerator GetEnumerator()
		{
		    return achievements.GetEnumerator();
		}

		System.Collections.Generic.IEnumerator<Achievement> 
		System.Collections.Generic.IEnumerable<Achievement>.GetEnumerator()
		{
		    return GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
		    return GetEnumerator();
		}

        #endregion

        private void MapAchievementForEvents(Achievement achievement)
        {
			foreach (string eventName in achievement.Descriptor.EventNames)
            {
                achievementEventMapping.Add(eventName, achievement);
            }
        }

        private void UnmapAchievementFromEvents(Achievement achievement)
        {
            foreach (string eventName in achievement.Descriptor.EventNames)
            {
                achievementEventMapping.Remove(
                    new KeyValuePair<string, Achievement>(eventName, achievement));
            }
        }

        #region Events

        /// <summary>
        /// Fires an event, with specified name. Some achievements may react to this event by increasing or unlocking.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="increment">Amount to increment achievement status for achievements reacting to this event.</param>
        /// <returns>True if at least one achievement was unlocked by this event.</returns>
        public bool FireEvent(string eventName, int increment = 1) 
        {
            Throw.ArgumentOutOfRange.If(increment < 0, "increment", increment, "Increment must be 0 or positive!");

            bool unlocked = false;
            // The shared scratch list is used as a stack. A hook that fires another event while
            // this loop runs appends its entries after end and removes only those, so this frame's
            // range stays valid.
            int start = achievementsForEvent.Count;
            if (achievementEventMapping.TryGetValues(eventName, achievementsForEvent))
            {
                // Only the outermost call opens and closes the persistence session, so nested or
                // batched saves share one session.
                bool sessionJustOpened = TryOpenPersistencySession();

                int end = achievementsForEvent.Count;
                for (int i = start; i < end; ++i)
                {
                    // Every matching achievement is processed; |= does not short-circuit after the
                    // first unlock.
                    unlocked |= TryUnlockAchievement(eventName, achievementsForEvent[i], increment);
                }

                // The range from start to end is removed even when nothing unlocked, so the
                // scratch list returns to its length on entry.
                achievementsForEvent.RemoveRange(start, end - start);
                TryClosePersistencySession(sessionJustOpened);

            }

			return unlocked;
		}
		
		private bool TryUnlockAchievement(string eventName, Achievement achievement, int increment)
		{
            bool progress = false;
            if (achievement.TryUnlock(this, increment, out progress))
            {
                OnAchievementUnlocked(eventName, achievement);
                return true;
            }

            if (progress) { OnAchievementProgressed(eventName, achievement); }
            return false;
        }

        /// <summary>
        /// Fires an event, with specified type. Some achievements may react to this event by increasing or unlocking.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <param name="increment">Amount to increment achievement status for achievements reacting to this event.</param>
        /// <returns>True if at least one achievement was unlocked by this event.</returns>
        public bool FireEvent<TEventEnum>(TEventEnum eventType, int increment = 1)
            where TEventEnum : struct, IComparable, IFormattable, IConvertible
        {
            return FireEvent(Enum<TEventEnum>.GetName(eventType), increment);
        }

        #endregion

  	    #region Time frames
  	    
        /// <summary>
        /// Starts specified time frame. Increasable achievements with this time frame as a condition can now increase.
        /// </summary>
        /// <param name="timeFrameName">Name of time frame to start..</param>
        public void StartTimeFrame(string timeFrameName) { timeFrames.Add(timeFrameName); }
        
        /// <summary>
        /// Starts specified time frame. Increasable achievements with this time frame as a condition can now increase.
        /// </summary>
        public void StartTimeFrame<TTimeFrameEnum>(TTimeFrameEnum timeFrameType) 
            where TTimeFrameEnum : struct, IComparable, IFormattable, IConvertible
        { StartTimeFrame(Enum<TTimeFrameEnum>.GetName(timeFrameType)); }
        
        /// <summary>
        /// Stops specified time frame and resets increasable achievements that were stopped by this time frame.
        /// </summary>
        /// <param name="timeFrameName">Name of time frame to stop.</param>
        public void StopTimeFrame(string timeFrameName)
        { 
            // Stopping a time frame that is not active does nothing, and no hooks run.
            if (timeFrames.Remove(timeFrameName))
            {
                bool sessionJustOpened = TryOpenPersistencySession();

                foreach (Achievement achievement in achievements)
                {
                    if (achievement.ShouldResetOnTimeFrameStop(timeFrameName))
                    {
                        // Only Value is reset; BestValue is kept. Achievements without a counter
                        // are left untouched.
                        achievement.Status.ResetCounter();
                        OnAchievementCounterReset(timeFrameName, achievement);
                    }
                }

                TryClosePersistencySession(sessionJustOpened);
            }
        }
        
        /// <summary>
        /// Stops specified time frame and resets increasable achievements that were stopped by this time frame.
        /// </summary>
        public void StopTimeFrame<TTimeFrameEnum>(TTimeFrameEnum timeFrameType)
            where TTimeFrameEnum : struct, IComparable, IFormattable, IConvertible
        { StopTimeFrame(Enum<TTimeFrameEnum>.GetName(timeFrameType)); }
        #endregion

        /// <summary>
        /// Checks if specified time frame is active.
        /// </summary>
        /// <param name="timeFrameName">Name of time frame to check.</param>
        /// <returns>True if the time frame is active, false otherwise.</returns>
        public bool IsTimeFrameActive(string timeFrameName) { return timeFrames.Contains(timeFrameName); }
        /// <summary>
        /// Checks if specified time frame is active.
        /// </summary>
        /// <returns>True if the time frame is active, false otherwise.</returns>
        public bool IsTimeFrameActive<TTimeFrameEnum>(TTimeFrameEnum timeFrameType)
            where TTimeFrameEnum : struct, IComparable, IFormattable, IConvertible
        { return IsTimeFrameActive(Enum<TTimeFrameEnum>.GetName(timeFrameType)); }
        
        /// <summary>
        /// Reset all achievements, regardless of status.
        /// </summary>
        public void ResetAchievements()
        {
			// Values may list an achievement once per event it maps, so a multi-event achievement
			// can be reset several times; Reset gives the same result each time.
			foreach (Achievement achievement in achievementEventMapping.Values)
			{
				achievement.Status.Reset();
			}

			OnAchievementsReset();
        }
        
        #region Event invokers
  	    
  	    /// <summary>
  	    /// Invokes AchievementsReset event.
  	    /// </summary>
		protected virtual void OnAchievementsReset()
        {
            if (AchievementsReset != null) { AchievementsReset(); }
            if (HasPersistencyManager) { PersistencyManager.AchievementsReset(); }
		}

  	    public bool TryOpenPersistencySession()
  	    {
  	        // Already open
  	        if (!HasPersistencyManager || PersistencyManager.IsSessionOpen) { return false; }

  	        PersistencyManager.StartSession();
  	        return true;
  	    }

  	    public void TryClosePersistencySession(bool sessionJustOpened)
  	    {
  	        if (sessionJustOpened && HasPersistencyManager && PersistencyManager.IsSessionOpen)
  	        {
  	            PersistencyManager.StopSession();
  	        }
  	    }

  	    /// <summary>
  	    /// Invokes AchievementUnlocked event.
  	    /// </summary>
  	    protected virtual void OnAchievementUnlocked(string eventName, Achievement achievement)
        {
            // User hooks run before the persistence manager is told of the change.
            SafeAchievementCallback(AchievementUnlocked, eventName, achievement);
            if (HasPersistencyManager) { PersistencyManager.AchievementUnlocked(eventName, achievement); }
        }

        /// <summary>
  	    /// Invokes AchievementProgressed event.
  	    /// </summary>
  	    protected virtual void OnAchievementProgressed(string eventName, Achievement achievement)
        {
            SafeAchievementCallback(AchievementProgressed, eventName, achievement);
            if (HasPersistencyManager) { PersistencyManager.AchievementProgressed(eventName, achievement); }
        }
        
		/// <summary>
  	    /// Invokes AchievementCounterReset event.
  	    /// </summary>
		protected virtual void OnAchievementCounterReset(string timeFrame, Achievement achievement)
		{
            SafeAchievementCallback(AchievementCounterReset, timeFrame, achievement);
            if (HasPersistencyManager) 
            { 
                PersistencyManager.AchievementCounterReset(timeFrame, achievement); 
            }
		}

        #endregion

        /// <summary>
  	    /// Invokes the callback if it is set.
  	    /// </summary>
		private void SafeAchievementCallback(Action<string, Achievement> callback,
		                                     string key, Achievement achievement)
		{
		    if (callback != null) { callback(key, achievement); }
		}
	}
}
