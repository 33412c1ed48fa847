/*
 * Stores the selected build category as a reactive string; CurrentCategory reads and writes its
 * value, so writes notify subscribers.
 */
using UniRx;

namespace Game
{
    public interface IBuildingCategorySelectionEntity : EntityService.IEntity
    {
        StringReactiveProperty SelectedCategoryProperty { get; }

        /// <summary>
        /// A default interface member, so it can be reached only through an
        /// IBuildingCategorySelectionEntity reference.
        /// </summary>
        public string CurrentCategory
        {
            get => SelectedCategoryProperty.Value;
            set => SelectedCategoryProperty.Value = value;
        }
    }
    
    public class SelectedCategoryEntity : EntityService.IEntity, IBuildingCategorySelectionEntity
    {
        public string Guid => nameof(SelectedCategoryEntity);
        public StringReactiveProperty SelectedCategoryProperty { get; } = new StringReactiveProperty();

        public void Dispose()
        {
            SelectedCategoryProperty.Dispose();
        }
    }
}
