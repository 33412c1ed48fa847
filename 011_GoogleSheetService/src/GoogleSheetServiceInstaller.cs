/*
 * Binds the settings and the CSV reader as singletons, so every sheet is read from one folder.
 */
using Zenject;

namespace GoogleSheetService
{
    public static class GoogleSheetServiceInstaller
    {
        public static void Install(DiContainer container)
        {
            container.Bind<GoogleSheetSettings>().AsSingle();
            container.Bind<IGoogleSheetService>().To<CsvSheetService>().AsSingle();
        }
    }
}
