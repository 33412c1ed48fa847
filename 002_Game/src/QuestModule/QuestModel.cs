/*
 * Holds one quest's fixed definition, read from a loosely typed record: name, text, duration,
 * owner NPC, quest type, and three tables that map a name to a count for tasks, penalties and
 * rewards. The quest system looks a model up by id to build a quest, set its targets and pay out
 * rewards, and new-game setup reads every model to seed saved progress.
 */
using System.Collections;
using Core;
using System.Collections.Generic;
using ModelService;

namespace Game.QuestModule
{
    public struct QuestModel : IItemModel
    {
        public readonly string Name;
        public readonly string Description;
        public readonly Dictionary<string, int> TaskList;
        public readonly Dictionary<string, int> PenaltyList;
        public readonly Dictionary<string, int> RewardList;
        /// <summary>
        /// Duration in hours. CreateQuest turns it into TimeSpan.FromHours(Time) and new-game setup
        /// into new TimeSpan(Time, 0, 0), so Time 3 gives 03:00:00 in both cases.
        /// </summary>
        public readonly int Time;
        public readonly string NpcOwnerId;
        public readonly QuestType QuestType;
        private string _id;
        public string Id => _id;

        public QuestModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);
            ParseUtil.TryGetValue(ht, "Name", out Name);
            ParseUtil.TryGetValue(ht, "Description", out Description);
            ParseUtil.TryGetValue(ht, "Time", out Time);
            ParseUtil.TryGetEnumValue(ht, "QuestType", ref QuestType);
            ParseUtil.TryGetValue(ht, "NpcOwnerId", out NpcOwnerId);
            // Each table is read from a pair of record entries, one named for its keys and one for
            // its values.
            ParseUtil.TryGetDictionary(ht, "TaskKeyList", "TaskValueList", ref TaskList);
            ParseUtil.TryGetDictionary(ht, "PenaltyKeyList", "PenaltyValueList", ref PenaltyList);
            ParseUtil.TryGetDictionary(ht, "RewardKeyList", "RewardValueList", ref RewardList);
        }
    }
}
