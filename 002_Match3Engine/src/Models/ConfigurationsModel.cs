/*
 * Groups logic, general and AI settings into one serializable configuration object.
 */
using System;

namespace Match3Engine.Models
{
    [Serializable]
    public class ConfigurationsModel
    {
        public LogicModel logic;
        public GeneralModel general;
        public AIModel ai;
    }
}
