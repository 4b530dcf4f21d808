/*
 * Loads a block probability table from a Resources text asset into a shared static list and
 * returns entries by clamped index. LoadTable base64-decodes and decrypts the asset, converts its
 * TSV text to a JSON array, and builds one BlockProbability per row; isLoadTable stops repeat
 * loads. GetBlockProbabilityData reads that shared list, so LoadTable has to run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BlockProbabilityTable
{
    static List<BlockProbability> s_blockProbabilityDatas = new List<BlockProbability>();
    public static List<BlockProbability> blockProbabilityDatas { get { return s_blockProbabilityDatas; } }

    public static bool isLoadTable = false;
    public static void LoadTable()
    {
        if (!isLoadTable)
        {
            TextAsset txt = Resources.Load<TextAsset>("Table/blockProbability");

            byte[] decodedData;
            Aes.Decrypt(Convert.FromBase64String(txt.text), Aes.Type.Simple, out decodedData);

            var jsonString = new StringBuilder();
            jsonString.Append("{");
            // The array is wrapped as an object under the "blockProbability" key so that
            // GetJSONList below can fetch it by that key.
            jsonString.Append(string.Format("\"blockProbability\" : {0}", JSONObject.TsvToJson(System.Text.Encoding.UTF8.GetString(decodedData))));
            jsonString.Append("}");

            JSONObject root = new JSONObject(jsonString.ToString());
            List<JSONObject> blockProbabilityList = root.GetJSONList("blockProbability");

            s_blockProbabilityDatas.Clear();
            for (int i = 0; i < blockProbabilityList.Count; ++i)
            {
                BlockProbability blockProbability = new BlockProbability(blockProbabilityList[i]);
                s_blockProbabilityDatas.Add(blockProbability);
            }
            isLoadTable = true;
        }
    }

    public BlockProbability GetBlockProbabilityData(int index)
    {
        // Out-of-range indices snap to the ends: with 5 rows, index 7 reads row 4 and index -1
        // reads row 0.
        return blockProbabilityDatas[Mathf.Clamp(index, 0, blockProbabilityDatas.Count - 1)];
    }
}
