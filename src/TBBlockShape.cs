using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shape of a block group: the cells it covers, relative to the cell under ColliderObject.
/// </summary>
public class TBBlockShape : MonoBehaviour
{
    public Transform ColliderObject;
    public List<TBBlockShapeDetails> objectBlocksids = new List<TBBlockShapeDetails>();
}
