using System.Collections.Generic;
using SolvaRel.Assets;
using SolvaRel.Utility;

namespace SolvaRel.Services
{
    /// <summary>
    /// System.IO.Stream을 통한 도전과제 로딩, 기록!
    /// </summary>
    /// <seealso cref="SolvaRel.Services.AchievementPersistencyManager"/>
    public class AchievementStreamPersistencyManager : AchievementPersistencyManager
    {	
        //------------------------------
        // Constructors

        private PersistentData<AchievementStatus[]> persistentData;
        /// <summary>
        /// Statuses gathered during a session; the same status can appear more than once if it
        /// changed several times.
        /// </summary>
        protected readonly List<AchievementStatus> achievementsChanged = new List<AchievementStatus>();
        
        /// <summary>
        /// 도전과제 저장 로딩 관리자를 초기화합니다.
        /// </summary>
        /// <param name="persistentData">저장될 데이터의 위치!</param>
        public AchievementStreamPersistencyManager(PersistentData<AchievementStatus[]> persistentData)
        {
            PersistentData = persistentData;
            // Saving everything on stop is the default; set this false to save only changed
            // statuses.
            ShouldPersistFullAchievementStatus = true;
        }

        /// <summary>
        /// 로컬도전과제 저장 로딩 관리자를 초기화합니다.
        /// </summary>
        public AchievementStreamPersistencyManager()
            : this(new PersistentData<AchievementStatus[]>(default(string), null))
        {
        }
        
        //------------------------------
        // System Event Handlers

        /// <summary>
        /// 도전과제 안 진행하는걸로 리셋.
        /// </summary>
        /// <see cref="SolvaRel.Services.AchievementSystem.ResetAll"/>
        public override void AchievementsReset()
        {
            // A reset saves all statuses at once, even outside a session.
            PersistFullAchievementStatus();
        }

        protected override void OnStartSession()
        {
            base.OnStartSession();

            achievementsChanged.Clear();
        }

        /// <summary>
        /// 도전과제 달성
        /// </summary>
        /// <param name="eventName">달성시킨 이벤트 이름</param>
        /// <param name="achievement">달성시킨 주체</param>
        /// <remarks>
        /// 뉴스 뉴스 도전 과제 달성!
        /// </remarks>
        public override void AchievementUnlocked(string eventName, Achievement achievement)
        {
            achievementsChanged.Add(achievement.Status);
        }

        /// <summary>
        /// 도전과제 진행 통보
        /// </summary>
        /// <param name="eventName">진행시킨 이벤트 이름</param>
        /// <param name="achievement">진행시킨 주체</param>
        /// <remarks>
        /// 뉴스 뉴스 도전과제 진행중!
        /// </remarks>
        public override void AchievementProgressed(string eventName, Achievement achievement)
        {
            achievementsChanged.Add(achievement.Status);
        }
        
        /// <summary>
        /// 카운터 리셋 통보
        /// </summary>
        /// <param name="timeFrame">만료된 카운터 타입</param>
        /// <param name="achievement">카운터를</param>
        /// <see cref="Achievement"/>
        public override void AchievementCounterReset(string timeFrame, Achievement achievement)
        {
            achievementsChanged.Add(achievement.Status);
        }
        
        protected override void OnStopSession()
        {
            base.OnStopSession();

            if (ShouldPersistFullAchievementStatus)
            {
                PersistFullAchievementStatus();
            }
            else
            {
                PersistAchievementChanged();
            }
        }

        protected void PersistFullAchievementStatus()
        {
            achievementsChanged.Clear();

            // Rebuilds the list from every achievement in the attached system, so System must be
            // set before this runs.
            foreach (var achievement in System)
            {
                achievementsChanged.Add(achievement.Status);
            }

            PersistAchievementChanged();
        }

        protected void PersistAchievementChanged()
        {
            // Nothing is written when the list is empty, so an unchanged session leaves saved data
            // as it is.
            if (achievementsChanged.Count > 0)
            {
                PersistentData.Value = achievementsChanged.ToArray();
                PersistentData.Save();

                achievementsChanged.Clear();
            }
        }
        
        //----------------------------
        // Properties
        
        /// <summary>
        /// 데이터를 담고있는!, 데이터를 어디에다가 쓰고 있는!
        /// </summary>
        public PersistentData<AchievementStatus[]> PersistentData
        {
            get { return persistentData; }
            set
            {
                // Null is rejected, so the save target is always set.
                Throw.ArgumentNull.IsNull(value, "PersistentData");

                persistentData = value;
            }
        }

        /// <summary>
        /// 달성 정보주면서 모든 정보 몽창몽창 주겠습니다~
        /// </summary>
        public bool ShouldPersistFullAchievementStatus { get; set; }
    }
}
