/*
 * Runs a three-phase show-and-hide cycle (appear, stay visible, disappear) with one timer per
 * phase. Each timer's callback starts the next phase and raises the matching event. Completion
 * maps the current phase to a 0–1 visibility level that rises while appearing, stays at 1 while
 * visible and falls while disappearing; LerpColor fades colors with it. Reactivate and
 * StartFadeOut carry progress across a reversal, so the level continues from where it was instead
 * of jumping. Update can also end the visible phase early on a button press or when the player
 * stands inside AutoHideRegion.
 */
using System;
using SolvaRel;
using SolvaRel.Framework;
using SolvaRel.Utility;
using Microsoft.Xna.Framework;

namespace Overburdened.Components {
    public class FadeInOutComponent : UpdateableComponent {
        public const string DefaultName = "FadeInOut";
        public const float DefaultMinimumVisibleCompletion = 0.25f;

        private readonly TimerComponent timerAppear, timerVisible, timerDisappear;

        public FadeInOutComponent(TimeSpan timeAppear, TimeSpan timeVisible, TimeSpan timeDisappear) {
            Name = DefaultName;
            timerAppear = new TimerComponent(timeAppear, false, OnAppear, TimerComponent.AutoComplete.Stop);
            timerVisible = new TimerComponent(timeVisible, false, OnVisibleOver, TimerComponent.AutoComplete.Stop);
            timerDisappear = new TimerComponent(timeDisappear, false, OnFinished, TimerComponent.AutoComplete.Continue);
            // Finishing the disappear timer here makes IsFinished report true before the first
            // Activate.
            timerDisappear.Finish();
            AutoHideMinimumVisibleCompletion = DefaultMinimumVisibleCompletion;
        }
        public event Action Appear, VisibleOver, Finished;

        public void ResetTimers(TimeSpan timeAppear, TimeSpan timeVisible, TimeSpan timeDisappear) {
            timerAppear.Interval = timeAppear;
            timerVisible.Interval = timeVisible;
            timerDisappear.Interval = timeDisappear;
        }
        public void ResetVisibleTime(TimeSpan timeVisible) {
            timerVisible.Interval = timeVisible;
        }

        public void Activate() {
            timerAppear.Restart();
            timerVisible.Stop();
            timerDisappear.Stop();
        }
        public void Reactivate() {
            if(timerAppear.IsStarted) {
                return;
            }
            if(timerVisible.IsStarted) {
                timerVisible.Restart();
                return;
            }
            if(timerDisappear.IsStarted) {
                // Reversing mid-fade-out keeps the current level. For example, 30% into
                // disappearing gives CompletionInverse 0.7, so appearing resumes at 0.7. This
                // value is set after Activate because Activate restarts the appear timer from
                // zero.
                var completionInverse = timerDisappear.CompletionInverse;
                Activate();
                timerAppear.Completion = completionInverse;
                return;
            }
            Activate();
        }
        private void OnAppear(TimerComponent t) {
            timerVisible.Restart();
            if(Appear != null) {
                Appear();
            }
        }
        private void OnVisibleOver(TimerComponent t) {
            timerDisappear.Restart();
            if(VisibleOver != null) {
                VisibleOver();
            }
        }
        private void OnFinished(TimerComponent t) {
            if(Finished != null) {
                Finished();
            }
        }

        public override void Update(GameTime gameTime) {
            // Timers are updated in reverse phase order, so a phase started by a callback during
            // this frame is not advanced until the next Update.
            timerDisappear.Update(gameTime);
            timerVisible.Update(gameTime);
            timerAppear.Update(gameTime);
            if(AutoHideOnInput) {
                var devices = SolvaRel.Game.Instance.InputSystem.InputDevices;
                foreach(var dev in devices) {
                    if(dev.IsAnyButtonDown) {
                        // A button press hides only once VisibleCompletion reaches
                        // AutoHideMinimumVisibleCompletion (0.25 by default), so the visible phase
                        // cannot be skipped the moment it starts.
                        HideIfVisible(AutoHideMinimumVisibleCompletion);
                        break;
                    }
                }
            }
            if(IsPlayerInFadeOutRegion()) {
                // Standing in AutoHideRegion hides at once, however long the visible phase has
                // run.
                HideIfVisible(0f);
            }
        }
        private bool IsPlayerInFadeOutRegion() {
            return Player != null && AutoHideRegion != null
                && AutoHideRegion.Value.Contains(Player.Movement.Point);
        }
        public Color LerpColor(Color colorStart, Color colorEnd) {
            return Color.Lerp(colorStart, colorEnd, Completion);
        }
        public void StartFadeOut() {
            if(timerAppear.IsStarted) {
                // Reversing mid-appear: at 40% appeared, CompletionInverse is 0.6, so the
                // disappear timer starts at 0.6 and Completion, its inverse, continues down from
                // 0.4.
                var completionInverse = timerAppear.CompletionInverse;
                ForceStartFadeOut();
                timerDisappear.Completion = completionInverse;
                return;
            }
            if(IsVisible) {
                ForceStartFadeOut();
            }
        }
        public void ForceStartFadeOut() {
            timerDisappear.Restart();
            timerVisible.Finish();
            timerVisible.Stop();
            timerAppear.Stop();
        }
        public void HideIfVisible(float minimumVisibleCompletion = DefaultMinimumVisibleCompletion) {
            if(IsVisible && VisibleCompletion >= minimumVisibleCompletion) {
                ForceStartFadeOut();
            }
        }
        public void MakeVisible() {
            timerVisible.Restart();
            timerAppear.Finish();
            timerAppear.Stop();
            timerDisappear.Stop();
        }
        public void Cancel() {
            timerDisappear.Stop();
            timerVisible.Stop();
            timerAppear.Stop();
        }

        /// <summary>
        /// A disappear timer that is started but already finished does not count as running.
        /// </summary>
        public bool IsStarted {
            get {
                return timerAppear.IsStarted ||
                    timerVisible.IsStarted ||
                    (timerDisappear.IsStarted && !timerDisappear.IsFinished);
            }
        }
        public bool IsFinished { get { return timerDisappear.IsFinished; } }
        public bool IsVisible { get { return timerVisible.IsStarted; } }
        /// <summary>
        /// Returns 0 when no timer is started, for example after Cancel.
        /// </summary>
        public float Completion {
            get {
                if(timerAppear.IsStarted) {
                    return timerAppear.Completion;
                }
                if(timerVisible.IsStarted) {
                    return 1f;
                }
                if(timerDisappear.IsStarted) {
                    return timerDisappear.CompletionInverse;
                }
                return 0f;
            }
        }
        public float VisibleCompletion {
            get { return timerVisible.Completion; }
        }

        public bool AutoHideOnInput { get; set; }
        public Rectangle? AutoHideRegion { get; set; }
        public PlayerComponent Player { get; set; }
        public float AutoHideMinimumVisibleCompletion { get; set; }
    }
}
