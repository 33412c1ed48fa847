/*
 * Development command that builds a starter production line through CreateStructureCommand.
 * Execute places two limestone storages, runs belts from the second storage's first output, puts a
 * crusher past the belt end, runs belts from every crusher output, then places a burner and runs
 * belts from its first output. Each step reads the ports or size of what was just built, so the
 * placements must stay in this order.
 */
using System.Collections.Generic;
using CommandService;
using ModelService;
using UnityEngine;

namespace Game.DevelopUtils
{
  public class Dev_InitialSceneSetupCommand
  {
    private readonly ICommandStorage _commandStorage;
    private readonly IItemModelStorage<StructureModel> _structureModels;

    private List<(Vector2Int, CellSide)> _nextConveyors;
    private int _conveyorIndex = 0;
    
    public Dev_InitialSceneSetupCommand(ICommandStorage commandStorage, IModelStorage modelStorage)
    {
      _commandStorage = commandStorage;
      _structureModels = modelStorage.GetStorage<StructureModel>();
    }
    
    public void Execute()
    {
      var createCommand = _commandStorage.Get<CreateStructureCommand>();
      
      var limestoneStorage = createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
      {
        ModelId = "limestone_storage",
        InitialCellPos = new Vector2Int(20, 1)
      }) as ModularStructure;

      limestoneStorage= createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
      {
        ModelId = "limestone_storage",
        InitialCellPos = new Vector2Int(6, 1)
      }) as ModularStructure;

      // endPort is the cell of the last belt, four cells out from the storage's first output; the
      // crusher starts one cell past it.
      var endPort = CreateConveyor(limestoneStorage.OutputPorts[0], 4, createCommand);

      // Half the model width (integer division) is taken off x to centre the crusher on the belt
      // line; a width of 3 gives an offset of 1, a width of 4 gives 2.
      var crusherSize = _structureModels.Get("limestone_crusher").Size;
      var limestoneCrusher = createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
      {
        ModelId = "limestone_crusher",
        InitialCellPos = endPort + new Vector2Int(0, 1) - new Vector2Int(crusherSize.x / 2 , 0)
      }) as ModularStructure;

      foreach (var crusherOutputPort in limestoneCrusher.OutputPorts)
      {
        CreateConveyor(crusherOutputPort, 4, createCommand);
      }

      // Five cells along +y from the crusher's first output: four belt cells plus one. This
      // matches the belt end only when that port's side steps along +y.
      endPort = limestoneCrusher.OutputPorts[0].WorldGridPos + new Vector2Int(0, 5);
      
      var limestoneBurnerSize = _structureModels.Get("limestone_burner").Size;
      var limestoneBurner = createCommand.Execute(new CreateStructureCommand.StructureCreatingProtocol()
      {
        ModelId = "limestone_burner",
        InitialCellPos = endPort - new Vector2Int(limestoneBurnerSize.x / 2 , 0)
      }) as ModularStructure;
      
      CreateConveyor(limestoneBurner.OutputPorts[0], 4, createCommand);
    }

    /// <summary>
    /// Lays length belts in a straight line out from the port, all facing the port's side, and
    /// returns the cell of the last belt. The position is advanced before each placement, so the
    /// port's own cell is never built on. Example: a port at (6,2) whose side vector is (0,1), with
    /// length 4, gives belts at (6,3) through (6,6) and returns (6,6). A length of 0 returns the
    /// port's cell and builds nothing.
    /// </summary>
    private static Vector2Int CreateConveyor(ISendingPort port, int length, CreateStructureCommand command)
    {
      var initialCellSide = port.CellSide;
      var cellSideVector = initialCellSide.ToVector2Int();
      var endPortPos = port.WorldGridPos;

      
      for (int i = 0; i < length; i++)
      {
        endPortPos += cellSideVector;
        command.Execute(new CreateStructureCommand.StructureCreatingProtocol()
        {
          ModelId = "conveyor_belt",
          InitialCellPos = endPortPos,
          Orientation = initialCellSide
        });
      }

      return endPortPos;
    }
  }
}
