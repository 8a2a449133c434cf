using SolvaRel.Utility;

namespace SolvaRel.Services
{
    /// <summary>
    /// 도전과제 시스템 인스턴스를 로딩, 기록하는 방법에 대한 기능을 제공하는 추상 클래스 입니다.
    /// </summary>
    public abstract class AchievementPersistencyManager
    {
        //------------------------
        // Member variables

        private AchievementSystem system;

        //------------------------
        // Abstract interface

        /// <summary>
        /// 도전과제 안 진행하는걸로 리셋.
        /// </summary>
        /// <see cref="SolvaRel.Services.AchievementSystem.ResetAll"/>
        public abstract void AchievementsReset();

        /// <summary>
        /// 도전과제 달성
        /// </summary>
        /// <param name="eventName">달성시킨 이벤트 이름</param>
        /// <param name="achievement">달성시킨 주체</param>
        public abstract void AchievementUnlocked(string eventName, Achievement achievement);
        
        /// <summary>
        /// 도전과제 진행 통보
        /// </summary>
        /// <param name="eventName">진행시킨 이벤트 이름</param>
        /// <param name="achievement">진행시킨 주체</param>
        /// <remarks>
        /// 뉴스 뉴스 도전과제 진행중!
        /// </remarks>
        public abstract void AchievementProgressed(string eventName, Achievement achievement);

        /// <summary>
        /// 카운터 리셋 통보
        /// </summary>
        /// <param name="timeFrame">만료된 카운터 타입</param>
        /// <param name="achievement">카운터를 가지고 있던 대상</param>
        /// <see cref="Achievement"/>
        public abstract void AchievementCounterReset(string timeFrame, Achievement achievement);
	
        /// <summary>
        /// 도전과제 인스턴스 로딩 세션을 시작합니다.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">이미 베기 세션이 시작되어 있다거나!</exception>
        /// <see cref="StopSession"/>
        public void StartSession()
        {
            // Sessions cannot nest; a second start throws.
            Throw.InvalidOperation.If(IsSessionOpen, "Persistency session already started!");

            IsSessionOpen = true;
            OnStartSession();
        }

        /// <summary>
        /// 내부 용도
        /// </summary>
        protected virtual void OnStartSession()
        {
        }

        /// <summary>
        /// 도전과제 인스턴스 로딩 세션을 중단합니다.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">세션이 시작되지 않았다거나!</exception>
        /// <see cref="StartSession"/>
        public void StopSession()
        {
            // OnStopSession runs while IsSessionOpen is still true, so overrides can still see the
            // open session.
            Throw.InvalidOperation.If(!IsSessionOpen, "Persistency session is not started!");

            OnStopSession();
            IsSessionOpen = false;
        }

        /// <summary>
        /// 내부 용도
        /// </summary>
        protected virtual void OnStopSession()
        {
        }

        //---------------------------
        // Public members

        /// <summary>
        /// 로딩 세션이 진행 중인지 나타내는 값!
        /// </summary>
        public bool IsSessionOpen { get; private set; }

        /// <summary>
        /// 붙어있는 시스템!?
        /// </summary>
        /// <exception cref="System.InvalidOperationException">이미 붙어있다거나!</exception>
        public AchievementSystem System
        {
            get { return system; }
            internal set
            {
                // A manager can be attached to only one system; the setter throws after the first
                // assignment.
                Throw.InvalidOperation.If(system != null, "Instance is already attached to an achievement system!");

                system = value;
            }
        }
    }
}
