using ModelService;
using Xunit;

namespace Game.Tests
{
    public class ModelServiceTests
    {
        private readonly struct ResourceModel : IItemModel
        {
            public string Id { get; }
            public readonly int CrateVolume;

            public ResourceModel(string id, int crateVolume)
            {
                Id = id;
                CrateVolume = crateVolume;
            }
        }

        private readonly ModelStorage _storage = new ModelStorage();

        [Fact]
        public void AStorageTakenBeforeLoadingFindsTheModelsRegisteredLater()
        {
            var resources = _storage.GetStorage<ResourceModel>();

            _storage.TryRegister(typeof(ResourceModel), new ResourceModel("Limestone", 4));
            _storage.TryRegister(typeof(ResourceModel), new ResourceModel("ammonia", 2));

            Assert.Equal(2, resources.Get("ammonia").CrateVolume);
            Assert.Equal(new[] { "Limestone", "ammonia" }, System.Array.ConvertAll(resources.GetAll(), model => model.Id));
            Assert.Equal("Limestone", _storage.GetSingle<ResourceModel>().Id);
        }

        [Fact]
        public void TryRegisterKeepsAnExistingEntry()
        {
            _storage.TryRegister(typeof(ResourceModel), new ResourceModel("default", 1));

            Assert.False(_storage.TryRegister(typeof(ResourceModel), new ResourceModel("default", 9)));
            Assert.Equal(1, _storage.GetItem<ResourceModel>("default").CrateVolume);
        }
    }
}
