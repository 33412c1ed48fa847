/*
 * Supplies fixed localization keys for tutorial texts and builds per-item keys by appending a
 * suffix to a building or resource id. The builders do no validation: a null id concatenates as
 * empty and leaves just the suffix.
 */
namespace Game
{
    public static class LocalizationKeys
    {
        /// <summary>
        /// Buildings and resources share the "_name" suffix and also the "_description" suffix, so
        /// a building and a resource with the same id resolve to the same key.
        /// </summary>
        private const string BuildingNameSuffix = "_name";
        private const string BuildingDescriptionSuffix = "_description";
        private const string BuildingShortDescriptionSuffix = "_short_description";

        private const string ItemNameSuffix = "_name";
        private const string ItemDescriptionSuffix = "_description";

        // tutorial
        public const string TutorialIntro = "tutorial_intro";
        public const string TutorialBuildingMenuAdvice = "tutorial_building_menu";
        public const string TutorialBuildingConstructionAdvice = "tutorial_building_construction";
        public const string TutorialConveyorAdvice = "tutorial_conveyor_advice";
        public const string TutorialAcceptQuest = "accept_quest_tutorial";
        public const string TutorialWorkshiftAdvice = "workshift_tutorial_advice";
        public const string TutorialTechcardControlText = "techcard_control_tutorial_advice";
        public const string TutorialBuildSecondInstallationAdvice = "tutorial_build_second_installation";
        public const string TutorialTechcardBalanceAdvice = "techcard_balance_tutorial_advice";
        public const string TutorialRepairText = "repair_tutorial_text";
        public const string TutorialPreFinalText = "pre_final_tutorial_text";
        public const string TutorialFinalText = "final_tutorial_text";
        
        public const string TutorialInstructorName = "tutorial_instructor_name";

        /// <summary>
        /// For example, the id "drill" gives "drill_name", "drill_description" and
        /// "drill_short_description".
        /// </summary>
        public static string ToBuildingName(string buildingId) => buildingId + BuildingNameSuffix;
        
        public static string ToBuildingDescription(string buildingId) => buildingId + BuildingDescriptionSuffix;
        
        public static string ToBuildingShortDescription(string buildingId) => buildingId + BuildingShortDescriptionSuffix;

        public static string ToProductionResourceName(string resourceId) => resourceId + ItemNameSuffix;
        
        public static string ToProductionResourceDescription(string resourceId) => resourceId + ItemDescriptionSuffix;

        /// <summary>
        /// Returns the category name unchanged, so the name itself is the key.
        /// </summary>
        public static string ToCategoryName(string categoryName) => categoryName;
    }
}
