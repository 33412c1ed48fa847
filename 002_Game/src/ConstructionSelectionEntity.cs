/*
 * Stores the id of the structure picked for building in a reactive string property. The
 * interface's default CurrentSelectionBuilding property reads and writes that same value, so
 * subscribers see each change.
 */
using System;
using EntityService;
using UniRx;

namespace Game
{
	public class ConstructionSelectionEntity : IConstructionSelectionEntity
	{
		public string Guid => nameof(ConstructionSelectionEntity);
		public StringReactiveProperty SelectedStructureIdProperty { get; } = new StringReactiveProperty();

		public void Dispose()
		{
			SelectedStructureIdProperty.Dispose();
		}
	}
	
	public interface IConstructionSelectionEntity : IEntity, IDisposable
	{
		StringReactiveProperty SelectedStructureIdProperty { get; }
		
		public string CurrentSelectionBuilding
		{
			get => SelectedStructureIdProperty.Value;
			set => SelectedStructureIdProperty.Value = value;
		}
		
		
	}
}
