using Zenject;

namespace LocalizationService
{
    /// <summary>
    /// Needs the GoogleSheetService bindings, which hold the localization sheet.
    /// </summary>
    public static class LocalizationInstaller
    {
        public static void Install(DiContainer container)
        {
            container.Bind<ILocalization>().To<SheetLocalization>().AsSingle();
        }
    }
}
