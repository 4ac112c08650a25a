using System;
using controls;
using Match3Engine.Data;
using network;
using onboarding;

namespace services
{
    /// <summary>
    /// Where the player is in the onboarding (the server keeps the phase in the user state) and runs the current phase
    /// </summary>
    public static class Onboarding
    {
        public static bool IS_BOARD_HIDDEN;
        public static bool IsBoosterLocked;
        public static SpecialAbilityType trainingSpecialAbility = SpecialAbilityType.Magic;

        private static OnboardingPhaseBase currentPhase;

        public static OnboardingPhase Phase
        {
            get { return (OnboardingPhase)MainUser.Instance.GetUserState().onboardingPhase; }
        }

        public static bool IsDone
        {
            get { return Phase >= OnboardingPhase.Done; }
        }

        /// <summary>
        /// The tutorial games are played against the local bot
        /// </summary>
        public static bool IsInSinglePlayer
        {
            get { return Phase < OnboardingPhase.ShowSelect; }
        }

        public static bool IsInAcademy
        {
            get { return Phase == OnboardingPhase.OnboardingArena; }
        }

        /// <summary>
        /// In the opening game the local player's time does not run out
        /// </summary>
        public static bool DisabledTimeup
        {
            get { return Phase == OnboardingPhase.Opening; }
        }

        public static bool IsPhaseDone(OnboardingPhase phase)
        {
            return Phase > phase;
        }

        /// <summary>
        /// A special piece created while the tutorial explains specials is shown enlarged
        /// </summary>
        public static OnboardingCreateExtra GetCreateSpecialVariant()
        {
            return !IsDone && UIOnboarding.Instance.GetCreateSpecialVariant() == CreateSpecialVariant.Long
                ? OnboardingCreateExtra.ExtraPacket
                : OnboardingCreateExtra.None;
        }

        /// <summary>
        /// Starts the phase the player is in (the server moves the player on when a phase finishes)
        /// </summary>
        public static void ExecuteOnboardingPhase()
        {
            Action onPhaseDone = () =>
            {
                currentPhase = null;
                // the next phase starts when the player is back at Home (the match-end popup leads there)
                if (!IsDone)
                {
                    AppManager.Flow.PlaceChanged += StartAtHome;
                }
            };

            switch (Phase)
            {
                case OnboardingPhase.Opening:
                    currentPhase = new OnboardingPhaseIntro(onPhaseDone);
                    break;
                case OnboardingPhase.FirstGame:
                    currentPhase = new OnboardingPhaseFirstGame(onPhaseDone);
                    break;
                case OnboardingPhase.OnboardingArena:
                    currentPhase = new OnboardingPhaseBoosters(onPhaseDone);
                    break;
                case OnboardingPhase.ShowSelect:
                    currentPhase = new OnboardingPhaseWaitForCharUnlock(onPhaseDone);
                    break;
            }
        }

        private static void StartAtHome(AppPlace current, AppPlace old)
        {
            if (current == AppPlace.Home)
            {
                AppManager.Flow.PlaceChanged -= StartAtHome;
                ExecuteOnboardingPhase();
            }
        }

        /// <summary>
        /// Ends the running phase and tells the server to skip the rest of the onboarding
        /// </summary>
        public static void SkipTutorial()
        {
            if (currentPhase != null)
            {
                currentPhase.IsForceQuit = true;
                // the phase goes on to its match end, which ends the tutorial's match
                currentPhase.jumpToStepName = "MatchEndPopup";
                currentPhase.ProceedToNextStep();
            }
            Singleton<MetaGameServerManager>.Instance.SkipOnboarding();
        }
    }
}
