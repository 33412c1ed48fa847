/*
 * Builds the string keys for UI elements by joining a fixed prefix or postfix to an id. It also
 * holds fixed keys for elements that need no id.
 */
namespace Game
{
    public static class UIProviderKeys
    {
        /// <summary>
        /// Prefixes go before the id and postfixes after it, with no separator added. For example,
        /// ToCategoryButtonProviderKey("food") gives "category_food".
        /// </summary>
        private const string CategoryPrefix = "category_";
        private const string BuildingConstructionPrefix = "building_construct_";
        private const string ConstructionWorkerPrefix = "construction_worker_";
        private const string UrgentButtonPrefix = "construction_button_";
        private const string QuestButtonPrefix = "quest_button_";
        private const string WorkShiftPostfix = "_workshift";
        private const string WorkShiftAddButtonPostfix = "_work_add_button";
        private const string WorkshiftStructureSelectorPostfix = "_workshift_selector";
        private const string TechCardParameterLinePostfix = "_techcard_line";

        /// <summary>
        /// These keys are used as given, for elements that exist only once.
        /// </summary>
        public const string BuildingCategoryZoneKey = "buildings_category_zone";
        public const string BuildButton = "build_button";
        public const string QuestsButton = "quests_button";
        public const string WorkShiftsButton = "workshifts_button";
        public const string TechCardWindowParametersZone = "tech_card_window";
        public const string TechCardProductionSpeedContainer = "tech_card_production_speed_container";

        public static string ToCategoryButtonProviderKey(string categoryName) => 
            CategoryPrefix + categoryName;

        public static string ToBuildingConstructButtonProviderKey(string buildingName) =>
            BuildingConstructionPrefix + buildingName;

        public static string ToConstructionWorkerButtonProviderKey(string workerGuid) =>
            ConstructionWorkerPrefix + workerGuid;

        public static string ToUrgentButtonKey(string guid) =>
            UrgentButtonPrefix + guid;

        public static string ToQuestButtonKey(string questId) =>
            QuestButtonPrefix + questId;

        /// <summary>
        /// The same worker guid gives distinct keys here and in the next method because the
        /// postfixes differ, for example "w1_workshift" and "w1_work_add_button".
        /// </summary>
        public static string ToWorkerShiftViewKey(string workerGuid) =>
            workerGuid + WorkShiftPostfix;

        public static string ToWorkshiftAddButtonKey(string workerGuid) =>
            workerGuid + WorkShiftAddButtonPostfix;

        /// <summary>
        /// Structure ids get their own postfix, so a structure id equal to a worker guid still
        /// gives a key distinct from the worker keys above.
        /// </summary>
        public static string ToWorkshiftStructureSelectorKey(string structureId) =>
            structureId + WorkshiftStructureSelectorPostfix;

        public static string ToTechCardParameterLineKey(string parameterId) => 
            parameterId + TechCardParameterLinePostfix;
    }
}
