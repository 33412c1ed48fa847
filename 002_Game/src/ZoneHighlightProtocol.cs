/*
 * Setup for a zone highlight: centre position, scale and material.
 */
using UnityEngine;

namespace Game
{
  public struct ZoneHighlightProtocol
  {
    public Vector3 CenterPos;
    public Vector3 Scale;
    public Material Material;
  }
}
