/*
 * Reads the saved progress JSON from PlayerPrefs under SaveProgressCommand.ProgressKey,
 * deserialises it into a PlayerProgress and installs that in the progress service. It returns
 * false and leaves the service unchanged when no save exists.
 */
using CommandService;
using Game.Units;
using Game.Utils;
using UnityEngine;

namespace Game.SaveLoadModule
{
    public class LoadProgressCommand : Command
    {
        public LoadProgressCommand(IProgressService progressService)
        {
            _progressService = progressService;
        }

        public override string Id => "LoadProgressCommand";
        private IProgressService _progressService;

        public bool LoadProgress()
        {
            if (PlayerPrefs.HasKey(SaveProgressCommand.ProgressKey))
            {
                var progress = PlayerPrefs.GetString(SaveProgressCommand.ProgressKey)
                    .ToDeserialized<PlayerProgress>();

                _progressService.Progress = progress;
                return true;
            }
            return false;
        }
    }
}
