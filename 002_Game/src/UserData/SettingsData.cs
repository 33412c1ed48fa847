/*
 * Keeps the player's sound and mouse settings as reactive values and plays sound effects. After
 * Init, each level change is copied to the settings model and saved to PlayerPrefs at once, and a
 * music change also sets the UI root's audio volume. Init also listens for structure-placed
 * messages and plays a placement sound at the current SFX level, limiting how often conveyors
 * trigger it. PlaySFX needs Init first because it reads the entity storage stored there.
 */
using EntityService;
using UniRx;
using UnityEngine;

namespace Game.UserData
{
public class SettingsData
{
    public readonly ReactiveProperty<float> SFXLevel = new();
    public readonly ReactiveProperty<float> MusicLevel = new();
    public readonly ReactiveProperty<float> MouseLevel = new();

    private SettingsModel _settingsModel;
    private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();
    private float _lastTimeConveyorPlayed;
    private EntityStorage _entityStorage;

    public void Init(SettingsModel settingsModel, UIService.UIRoot uiRoot, EntityStorage entityStorage)
    {
        _entityStorage = entityStorage;
        _lastTimeConveyorPlayed = Time.realtimeSinceStartup;
        _settingsModel = settingsModel;

        // These values are forced out before the subscriptions below exist. Each Subscribe then
        // replays the current value at once, so Init itself rewrites all three PlayerPrefs keys
        // and sets the music volume.
        SFXLevel.SetValueAndForceNotify(_settingsModel.SFXLevel);
        MusicLevel.SetValueAndForceNotify(_settingsModel.MusicLevel);
        MouseLevel.SetValueAndForceNotify(_settingsModel.MouseLevel);

        SFXLevel.Subscribe(f =>
        {
            _settingsModel.SFXLevel = f;
            PlayerPrefs.SetFloat("sfx_level", f);
            PlayerPrefs.Save();
        }).AddTo(_compositeDisposable);
        MusicLevel.Subscribe(f =>
        {
            _settingsModel.MusicLevel = f;
            // Music is scaled to 17% of the slider value, so a level of 1 gives a volume of 0.17.
            // MonoAudioSourceLoad takes its factor from its mult field.
            uiRoot.AudioSource.volume = 0.17f * f;
            PlayerPrefs.SetFloat("music_level", f);
            PlayerPrefs.Save();
        }).AddTo(_compositeDisposable);
        MouseLevel.Subscribe(f =>
        {
            _settingsModel.MouseLevel = f;
            PlayerPrefs.SetFloat("mouse_level", f);
            PlayerPrefs.Save();
        }).AddTo(_compositeDisposable);

        MessageBroker.Default.Receive<SceneEntityOnStructureViewPlacedMessage>().Subscribe(message =>
        {
            if (message.StructureView == null)
                return;

            var audioSource = message.StructureView.AudioSource;

            if (audioSource == null)
                return;

            // A placement sound uses the stored SFX level directly as its volume, so a level of
            // 0.6 plays at 0.6.
            audioSource.volume = _settingsModel.SFXLevel;

            if (message.IsConveyor)
            {
                // A conveyor placed within 0.3 s of the last one that played stays silent. For
                // example, with placements at 10.0 s and 10.2 s, only the first plays. The timer
                // starts at Init, so a conveyor placed within 0.3 s of Init is silent too.
                if (Time.realtimeSinceStartup - _lastTimeConveyorPlayed < 0.3f)
                {
                    return;
                }

                _lastTimeConveyorPlayed = Time.realtimeSinceStartup;
            }

            var gameResources = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            var audioClip = gameResources.GetAudioClip("structure_placed");
            audioSource.clip = audioClip;
            audioSource.loop = false;
            audioSource.Play();
        }).AddTo(_compositeDisposable);
    }

    /// <summary>
    /// Swaps in the named clip from the game resources, sets looping, and plays it without touching
    /// the source's volume. A null source is ignored.
    /// </summary>
    public void PlaySFX(AudioSource source, string sfxId, bool loop = false)
    {
        if (source == null)
            return;

        var gameplayResources = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
        var clip = gameplayResources.GetAudioClip(sfxId);

        source.clip = clip;
        source.loop = loop;
        source.Play();
    }

    public void StopSFX(AudioSource source)
    {
        if (source == null)
            return;

        source.Stop();
    }
}
}
