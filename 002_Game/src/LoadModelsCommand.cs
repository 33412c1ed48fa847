using System.Collections;
using CommandService;
using GoogleSheetService;
using ModelService;

namespace Game
{
    /// <summary>
    /// Loads the sheet named after the model type and registers one model per row; each model
    /// type is built from a row by its IDictionary constructor.
    /// </summary>
    public class LoadModelsCommand<T> : Command where T : IItemModel
    {
        public override string Id => $"Load{typeof(T).Name}sCommand";

        private readonly IGoogleSheetService _sheets;
        private readonly IModelStorage _modelStorage;

        public LoadModelsCommand(IGoogleSheetService sheets, IModelStorage modelStorage)
        {
            _sheets = sheets;
            _modelStorage = modelStorage;
        }

        protected override void DoSync()
        {
            var constructor = typeof(T).GetConstructor(new[] { typeof(IDictionary) });
            foreach (var row in _sheets.GetRows(typeof(T).Name))
            {
                _modelStorage.TryRegister(typeof(T), (T) constructor.Invoke(new object[] { row }));
            }
        }
    }
}
