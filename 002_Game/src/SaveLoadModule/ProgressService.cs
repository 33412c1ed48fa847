/*
 * Holds the one current PlayerProgress that the save, load and init commands read and replace.
 */
namespace Game.SaveLoadModule
{
    public class ProgressService : IProgressService
    {
        public PlayerProgress Progress { get; set; }
    }
}
