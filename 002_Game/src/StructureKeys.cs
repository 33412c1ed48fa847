/*
 * Model id strings for structures. LimestoneStorage, LimestoneCrusher, LimestoneBurner and
 * ConveyorBelt match the literals Dev_InitialSceneSetupCommand passes to CreateStructureCommand;
 * the rest name the reactor, the fast belt, the balancers and three kinds of pipe.
 */
namespace Game
{
  public static class StructureKeys
  {
    public const string LimestoneStorage = "limestone_storage";
    public const string LimestoneCrusher = "limestone_crusher";
    public const string LimestoneBurner = "limestone_burner";
    public const string LimeMilkReactor = "lime_milk_reactor";
    public const string ConveyorBelt = "conveyor_belt";
    public const string FastConveyorBelt = "fast_conveyor_belt";
    public const string TwoCellsBalancer = "two_cells_balancer";
    public const string ThreeCellsBalancer = "three_cells_balancer";
    public const string LiquidPipe = "liquid_pipe";
    public const string HeavyGasPipe = "heavy_gas_pipe";
    public const string LightGasPipe = "light_gas_pipe";
  }
}
