/*
 * Serializable snapshot of one quest's saved state: the model id, progress per task, remaining
 * time and status.
 */
using System;
using System.Collections.Generic;

namespace Game.QuestModule
{
    [Serializable]
    public class QuestProgressData
    {
        public string QuestId;
        public Dictionary<string, int> ProgressValues;
        public TimeSpan EndTime;
        public QuestStatus Status;
    }
}
