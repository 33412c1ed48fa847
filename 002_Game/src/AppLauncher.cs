/*
 * Sets up startup loading. It looks for an optional loader window by tag and connects the command
 * queue's progress events to it. It also sets the frame rate and language, queues the startup
 * commands in order, and starts them.
 */
using System;
using CommandService;
using LocalizationService;
using UnityEngine;
using Zenject;

namespace Game
{
    public class AppLauncher
    {
        public AppLauncher(IInstantiator instantiator, ILocalization localization)
        {
            UILoaderWindow loaderWindow = null;
            // When no object carries this tag, the queue still runs but shows no progress.
            var loadScreensGameObject = GameObject.FindGameObjectWithTag("UILoaderWindow");
            
            if (loadScreensGameObject != null)
            {
                loaderWindow = loadScreensGameObject.GetComponent<UILoaderWindow>();
            }
            var commandQueue = instantiator.Instantiate<CommandQueue>();
            
            if (loaderWindow != null)
            {
                commandQueue.ProgressUpdate += (_, f) => loaderWindow.SetProgress(f.Progress);
                // When the last command finishes, the bar is forced to full, whatever progress was
                // last reported.
                commandQueue.AllCommandsDone += (sender, args) => loaderWindow.SetProgress(1);
            }
            Application.targetFrameRate = 60;
            localization.SetLanguage(Language.RUS);
            
            commandQueue.AddCommand<UIServiceInitCommand>();
            commandQueue.AddCommand<GetAllCommandsCommand>();
            commandQueue.AddCommand<LoadGameResourcesCommand>();
            // The model-loading commands are queued between resource loading and launch, so they
            // run in that order.
            ModelsLoader.LoadModels(commandQueue);
            commandQueue.AddCommand<LaunchCommand>();
            
            commandQueue.StartExecute();
        }
    }
}
