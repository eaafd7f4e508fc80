using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An environment of the road: its ground colours and the ground pieces laid on each side.
/// </summary>
[System.Serializable]
public struct EnvironmentStruct
{
    public Color LightGroundColor;
    public Color DarkGroundColor;
    public List<GameObject> LeftGroundPrefabs;
    public List<GameObject> RightGroundPrefabs;
}
