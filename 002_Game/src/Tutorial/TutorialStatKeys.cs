/*
 * String keys for tutorial state. They cover ids and links for the first and second tutorial
 * buildings, a connecting building, and the tutorial quest. They also name the name, description
 * and sprite of the quest giver and of the instructor, a tech card parameter value, and a flag
 * that disables breaks. Each building has separate id and link keys, so both entries exist under
 * different strings.
 */
namespace Game.Tutorial
{
  public static class TutorialStatKeys
  {
    public const string FirstTutorialBuildingId = "construct_tutorial_building";
    public const string ConnectingStorageBuilding = "connecting_tutorial_building";
    
    public const string FirstTutorialBuildingLink = "constructed_building";
    
    public const string TutorialQuestKey = "tutorial_quest_key";

    public const string SecondTutorialBuildingId = "second_tutorial_building_id";
    public const string SecondTutorialBuildingLink = "second_tutorial_building_link";
    
    public const string TutorialQuestorName = "tutorial_quest_npc_name";
    public const string TutorialQuestorDescription = "tutorial_quest_npc_description";
    public const string TutorialQuestorSprite = "tutorial_questor_sprite";

    public const string TutorialInstructorName = "tutorial_instructor_name";
    public const string TutorialInstructorDescription = "tutorial_instructor_description";
    public const string TutorialInstructorSprite = "tutorial_instructor_sprite";
    
    public const string TechCardTutorialParameterValueKey = "tech_card_parameter_value";
    
    public const string DisableBreaksFlagKey = "disable_breaks_flag";
  }
}
