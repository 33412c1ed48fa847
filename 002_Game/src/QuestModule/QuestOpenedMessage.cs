/*
 * Published through MessageBroker when a quest's details are opened; carries that quest.
 */
namespace Game.QuestModule
{
    public readonly struct QuestOpenedMessage
    {
        public readonly IQuest Quest;

        public QuestOpenedMessage(IQuest quest) => Quest = quest;
    }
}
