/*
 * Setup for one selector cell view: parent, world position and material.
 */
using UnityEngine;

namespace Game
{
  public struct SelectorCellViewProtocol
  {
    public Transform Parent;
    public Vector3 WorldPos;
    public Material Material;
  }
}
