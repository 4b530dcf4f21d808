/*
 * Keeps the cat catalogue and the player's cat state in static fields. LoadTable fills catDatas
 * once from an encrypted TSV resource, restores the selected id, the equipped id and the owned id
 * list from PlayerPrefs, and then raises both change events. SelectCat and EquipCat each update an
 * id, persist it and raise the matching event. AddOwneCat and ImportData rewrite the owned list.
 * Owned ids are stored as one slash-joined string in both PlayerPrefs and ExportData, so
 * SaveOwneInfo, ExportData and the two parsers must agree on that format.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

public class CatTable
{
    /// <summary>
    /// Both events start with an empty handler, so they can be raised without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public static event Action OnSelectCat = delegate { };
    public static event Action OnEquipCat = delegate { };

    public static bool isLoadTable = false;

    static Dictionary<int, CatData> s_catDatas = new Dictionary<int, CatData>();
    public static Dictionary<int, CatData> catDatas { get { return s_catDatas; } }

    public static List<int> owneCatIds = new List<int>();

    /// <summary>
    /// The value -1 matches no table entry, so selectCat and equipCat return null until LoadTable
    /// or ImportData sets real ids.
    /// </summary>
    public static int selectCatID = -1;
    public static int equipCatID = -1;

    public static bool isOwne(CatData cat)
    {
        return owneCatIds.Contains(cat.id);
    }

    /// <summary>
    /// The list is saved even when the id was already present, so PlayerPrefs matches the in-memory
    /// list after every call.
    /// </summary>
    public static void AddOwneCat(CatData cat)
    {
        if (!isOwne(cat))
        {
            owneCatIds.Add(cat.id);
        }
        SaveOwneInfo();
    }

    public static void SaveOwneInfo()
    {
        // Joins the ids with '/', e.g. [0, 3, 7] becomes "0/3/7"; an empty list stores an empty
        // string.
        StringBuilder strBuilder = new StringBuilder();

        for (int i = 0; i < owneCatIds.Count; i++)
        {
            if (i != 0)
            {
                strBuilder.Append('/');
            }
            strBuilder.Append(owneCatIds[i].ToString());
        }

        PlayerPrefs.SetString("owneCatIds", strBuilder.ToString());
    }

    public static JSONObject ExportData()
    {
        Dictionary<string, object> res = new Dictionary<string, object>();

        StringBuilder strBuilder = new StringBuilder();

        for (int i = 0; i < owneCatIds.Count; i++)
        {
            if (i != 0)
            {
                strBuilder.Append('/');
            }
            strBuilder.Append(owneCatIds[i].ToString());
        }

        res.Add("owneCatIds", strBuilder.ToString());

        res.Add("selectCatID", selectCatID);
        res.Add("equipCatID", equipCatID);

        return new JSONObject(res);
    }

    public static void ImportData(JSONObject data)
    {
        if (data == null)
        {
            return;
        }

        // Each field is applied only when it is present; the value is written to PlayerPrefs first
        // and then read back, so memory and storage hold the same value.
        if (data.Get("selectCatID") != null)
        {
            PlayerPrefs.SetInt("selectCat", data.GetInt("selectCatID"));
            selectCatID = PlayerPrefs.GetInt("selectCat", 0);
        }

        if (data.Get("equipCatID") != null)
        {
            PlayerPrefs.SetInt("equipCat", data.GetInt("equipCatID"));
            equipCatID = PlayerPrefs.GetInt("equipCat", 0);
        }

        if (data.Get("owneCatIds") != null)
        {
            PlayerPrefs.SetString("owneCatIds", data.GetString("owneCatIds"));
            owneCatIds.Clear();
            string catIds = PlayerPrefs.GetString("owneCatIds");
            if (!string.IsNullOrEmpty(catIds))
            {
                // Pieces that are not integers are skipped and repeated ids are kept once, e.g.
                // "2/x/2/5" yields [2, 5].
                string[] ownStr = catIds.Split('/');
                for (int i = 0; i < ownStr.Length; i++)
                {
                    int itemId = -1;
                    if (int.TryParse(ownStr[i], out itemId))
                    {
                        if (!owneCatIds.Contains(itemId))
                            owneCatIds.Add(itemId);
                    }
                }
            }
        }
    }

    public static CatData selectCat
    {
        get
        {
            if (catDatas.ContainsKey(selectCatID))
            {
                return catDatas[selectCatID];
            }

            return null;
        }
    }
    public static CatData equipCat
    {
        get
        {
            if (catDatas.ContainsKey(equipCatID))
            {
                // An equipped cat that is no longer owned is swapped for the entry with id 0.
                // Because EquipCat updates equipCatID, the return below yields that fallback, and
                // a table without id 0 throws here.
                if (!catDatas[equipCatID].isOwne)
                {
                    EquipCat(catDatas[0]);
                }

                return catDatas[equipCatID];
            }

            return null;
        }
    }

    public static void LoadTable()
    {
        if (!isLoadTable)
        {
            TextAsset textAsset = Resources.Load<TextAsset>("Table/cats");

            //Aes 복호화
            byte[] bytes;
            // The resource text is Base64. It is decoded, decrypted, read as UTF-8 TSV and
            // converted to a JSON array, then wrapped under "catTable" so it parses as one root
            // object.
            Aes.Decrypt(Convert.FromBase64String(textAsset.text), Aes.Type.Simple, out bytes);

            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("{");
            strBuilder.Append(string.Format("\"catTable\" : {0}", JSONObject.TsvToJson(Encoding.UTF8.GetString(bytes))));
            strBuilder.Append("}");
            JSONObject root = new JSONObject(strBuilder.ToString());
            List<JSONObject> list = root.GetJSONList("catTable");
            s_catDatas.Clear();

            for (int i = 0; i < list.Count; i++)
            {
                CatData itemData = new CatData(list[i]);
                // Add throws on a repeated id; isLoadTable then stays false, so a later call
                // retries the whole load.
                s_catDatas.Add(itemData.id, itemData);
            }

            selectCatID = PlayerPrefs.GetInt("selectCat", 0);
            equipCatID = PlayerPrefs.GetInt("equipCat", 0);

            owneCatIds.Clear();
            string catIds = PlayerPrefs.GetString("owneCatIds");
            if (!string.IsNullOrEmpty(catIds))
            {
                string[] ownStr = catIds.Split('/');
                for (int i = 0; i < ownStr.Length; i++)
                {
                    int itemId = -1;
                    if (int.TryParse(ownStr[i], out itemId))
                    {
                        if (!owneCatIds.Contains(itemId))
                            owneCatIds.Add(itemId);
                    }
                }
            }

            // Raised after the ids are restored, so listeners read the saved selection rather than
            // -1.
            OnSelectCat();
            OnEquipCat();

            isLoadTable = true;
        }
    }

    public static void SelectCat(CatData catData)
    {
        if (catData == null)
        {
            return;
        }

        PlayerPrefs.SetInt("selectCat", catData.id);

        selectCatID = catData.id;

        OnSelectCat();
    }

    public static void EquipCat(CatData catData)
    {
        if (catData == null)
        {
            return;
        }

        PlayerPrefs.SetInt("equipCat", catData.id);

        equipCatID = catData.id;

        OnEquipCat();
    }
}
