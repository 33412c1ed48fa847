/*
 * Listens on the default UniRx message broker for LoadSceneAdditive and UnloadScene messages, and
 * loads or unloads the scene they name.
 */
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{

    public class SceneLoader :
        MonoBehaviour
    {
        private void Awake()
        {
            // The object survives scene loads, so the subscriptions below, tied to it by AddTo,
            // stay alive.
            DontDestroyOnLoad(this);
            
            MessageBroker.Default.Receive<LoadSceneAdditive>()
                .Subscribe(scene =>
                {
                    SceneManager.LoadScene(scene.SceneName, LoadSceneMode.Additive);
                })
                .AddTo(this);
            
            MessageBroker.Default.Receive<UnloadScene>()
                .Subscribe(scene =>
                {
                    SceneManager.UnloadSceneAsync(scene.SceneName);
                })
                .AddTo(this);
        }
    }
}
