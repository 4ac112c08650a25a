/*
 * Onboarding phase built from the configured wait-for-character-unlock steps; its constructor
 * calls ProceedToNextStep at once, with no other setup.
 */
using System;
using controls;
using UnityEngine;
using ui;
// using store;

namespace onboarding
{
    public class OnboardingPhaseWaitForCharUnlock : OnboardingPhaseBase
    {
        public OnboardingPhaseWaitForCharUnlock(Action proceedCallback) : base(proceedCallback,
            Configurations.onboarding.steps_showSelectWaitForCharUnlock)
        {
            
            ProceedToNextStep();
        }
    }
}
