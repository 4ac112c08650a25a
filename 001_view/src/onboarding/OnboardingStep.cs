using System;
using Newtonsoft.Json.Linq;

namespace onboarding
{
    /// <summary>
    /// One step of an onboarding phase (from config/Onboarding): the phase's method to call, its parameters and the host's text
    /// </summary>
    public class OnboardingStep
    {
        public string functionName;
        public string hostText;
        public string tooltipDirection;
        public JObject functionParams;
        public bool skipStep;

        public Action onComplete;
    }
}
