/*
 * Holds one shared lookup from block color name to sprite data. Awake keeps the first instance as
 * the static one and destroys the GameObject of any later copy. Start rebuilds the dictionary from
 * the inspector list, so lookups made before Start find nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBBlockColors : MonoBehaviour
{

    public static TBBlockColors instance;

    public List<TBColorData> BlockColorData = new List<TBColorData>();
    public Dictionary<TBBlockColorName, TBColorData> BlockColorDic = new Dictionary<TBBlockColorName, TBColorData>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    // Use this for initialization
    void Start()
    {
        BlockColorDic.Clear();
        for (int count=0; count < BlockColorData.Count; count++)
        {
            // When a color is listed twice, the first entry wins and later ones are skipped.
            if (!BlockColorDic.ContainsKey(BlockColorData[count].blockColorName))
            {
                BlockColorDic.Add(BlockColorData[count].blockColorName, BlockColorData[count]);
            }
        }
}

}

[System.Serializable]
public class TBColorData
{
    public TBBlockColorName blockColorName;
    public Sprite sprite;
}
