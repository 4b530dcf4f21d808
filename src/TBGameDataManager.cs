/*
 * Keeps the current game session as an XML document held in memory, with typed properties that
 * read and write attributes on fixed child elements of the root. ResetDoc builds the empty
 * skeleton each time the component is enabled, and gameplay code then adds or updates block and
 * bomb elements keyed by row and column. SaveData serializes the document into PlayerPrefs under
 * "GameData", and CheckForLastStatus parses it back, resuming play only when moves and blocks were
 * recorded. ExportData and ImportData move the same two strings through a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using UnityEngine;

public class TBGameDataManager : MonoBehaviour
{
	public static TBGameDataManager instance;

	public XDocument GameDoc;

	public int isHelpRunning;

	public bool PlayFromLastStatus;

	public bool ActivingLastSession;

	public string lastMoveData = string.Empty;

	public string currentMoveData = string.Empty;

	public int totalMove
	{
		get
		{
			// Each getter returns 0 when its element is absent, and each setter then does nothing,
			// so the values are meaningful only after ResetDoc or a parsed document supplies the
			// element.
			if (GameDoc.Root.Element("totalMove") != null)
			{
				return (int)GameDoc.Root.Element("totalMove").Attribute("count");
			}
			return 0;
		}
		set
		{
			if (GameDoc.Root.Element("totalMove") != null)
			{
				GameDoc.Root.Element("totalMove").Attribute("count").SetValue(value);
			}
		}
	}

	public int currentScore
	{
		get
		{
			if (GameDoc.Root.Element("currentScore") != null)
			{
				return (int)GameDoc.Root.Element("currentScore").Attribute("score");
			}
			return 0;
		}
		set
		{
			if (GameDoc.Root.Element("currentScore") != null)
			{
				GameDoc.Root.Element("currentScore").Attribute("score").SetValue(value);
			}
		}
	}

	public int currentCombo
	{
		get
		{
			if (GameDoc.Root.Element("currentCombo") != null)
			{
				return (int)GameDoc.Root.Element("currentCombo").Attribute("combo");
			}
			return 0;
		}
		set
		{
			// Raising the combo also raises MaxCombo, so maxCombo holds the highest combo set
			// since the document was built; setting 3, then 5, then 2 leaves maxCombo at 5.
			if (value > MaxCombo)
			{
				MaxCombo = value;
			}

			if (GameDoc.Root.Element("currentCombo") != null)
			{
				GameDoc.Root.Element("currentCombo").Attribute("combo").SetValue(value);
			}
		}
	}

	public int MaxCombo
	{
		get
		{
			if (GameDoc.Root.Element("currentCombo") != null)
			{
				return (int)GameDoc.Root.Element("currentCombo").Attribute("maxCombo");
			}
			return 0;
		}
		set
		{
			if (GameDoc.Root.Element("currentCombo") != null)
			{
				GameDoc.Root.Element("currentCombo").Attribute("maxCombo").SetValue(value);
			}
		}
	}

	public int remainMoveCount
	{
		get
		{
			if (GameDoc.Root.Element("stage") != null)
			{
				return (int)GameDoc.Root.Element("stage").Attribute("remainMoveCount");
			}
			return 0;
		}
		set
		{
			if (GameDoc.Root.Element("stage") != null)
			{
				GameDoc.Root.Element("stage").Attribute("remainMoveCount").SetValue(value);
			}
		}
	}

	public void SetRemainBlockCount(int index, int value)
	{
		// For index 1 the attribute is "remainBlock_1_Count". ResetDoc creates indexes 0 to 2
		// only, so other indexes are ignored here and read as 0 below.
		var name = $"remainBlock_{index}_Count";
		if (GameDoc.Root.Element("stage") != null && GameDoc.Root.Element("stage").Attribute(name) != null)
		{
			GameDoc.Root.Element("stage").Attribute(name).SetValue(value);
		}
	}

	public int GetRemainBlockCount(int index)
	{
		var name = $"remainBlock_{index}_Count";
		if (GameDoc.Root.Element("stage") != null && GameDoc.Root.Element("stage").Attribute(name) != null)
		{
			return (int)GameDoc.Root.Element("stage").Attribute(name);
		}
		return 0;
	}

	/// <summary>
	/// The first instance to wake becomes the shared instance, and any later copy destroys its own
	/// GameObject.
	/// </summary>
	private void Awake()
	{
		if (TBGameDataManager.instance == null)
		{
			TBGameDataManager.instance = this;
		} else
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}

	private void Start()
	{
	}

	public void OnEnable()
	{
		// Each enable replaces the document with a fresh skeleton and discards unsaved in-memory
		// state; only what SaveData wrote to PlayerPrefs survives.
		ResetDoc();
	}

	public void ResetDoc()
	{
		GameDoc = new XDocument();
		GameDoc.Declaration = new XDeclaration("1.0", "UTF-16", "no");
		XElement resources = new XElement("resources");
		XElement totalScore = new XElement("totalScore", new XAttribute("score", 0));
		XElement totalMove = new XElement("totalMove", new XAttribute("count", 0));
		XElement currentScore = new XElement("currentScore", new XAttribute("score", 0));
		XElement currentCombo = new XElement("currentCombo", new XAttribute("combo", 0), new XAttribute("maxCombo", 0));
		XElement mode = new XElement("currentMode", new XAttribute("modeId", string.Empty));
		XElement suggestedObject = new XElement("suggestedObject", new XAttribute("currentIndex", 0), new XAttribute("objectList", string.Empty));
		XElement dropBlock = new XElement("dropBlock", new XAttribute("timer", 0), new XAttribute("time", 10), new XAttribute("slowTimer", 0));
		XElement currentStage = new XElement("stage", new XAttribute("remainMoveCount", 0));

		// Three goal counters are created, one for each index that ResetStageInfo and
		// SetRemainBlockCount can write.
		for (var i = 0; i < 3; i++)
		{
			currentStage.Add(new XAttribute($"remainBlock_{i}_Count", 0));
		}

		resources.Add(totalScore);
		resources.Add(totalMove);
		resources.Add(currentScore);
		resources.Add(currentCombo);
		resources.Add(mode);
		resources.Add(suggestedObject);
		resources.Add(dropBlock);
		resources.Add(currentStage);
		GameDoc.Add(resources);
	}

	public void CheckForLastStatus()
	{
		if (PlayerPrefs.GetString("GameData", string.Empty) != string.Empty)
		{
			GameDoc = XDocument.Parse(PlayerPrefs.GetString("GameData", string.Empty));
			XElement root = GameDoc.Root;
			// A saved session is resumed only if it has at least one recorded move and at least
			// one block element; otherwise the stored data is cleared.
			if (totalMove > 0 && root.Elements("block").Count() > 0)
			{
				PlayFromLastStatus = true;
				// modeId holds the enum's integer value, as written by SaveData.
				TBGameMode lastMode = (TBGameMode)int.Parse(GameDoc.Root.Element("currentMode").Attribute("modeId").Value);
				TBGamePlay.startStageId = StageTable.currentStageID;
				TBGamePlay.GamePlayMode = lastMode;
                TBGameController.instance.FadeInOutScreen(()=>
				{
                    TBGameController.instance.ChangeMainUI(TBWindowType.GamePlay, true);
				}, null);
				lastMoveData = PlayerPrefs.GetString("lastMoveData", string.Empty);
				// Keeps the loaded document as text, matching what SaveData stores in
				// currentMoveData.
				currentMoveData = GameDoc.ToString();
                ActivingLastSession = true;
			}
			else
			{
				// ResetGameData also rebuilds the document, deletes both PlayerPrefs keys and
				// resets item buy counts.
				ResetGameData();
				lastMoveData = string.Empty;
                ActivingLastSession = false;
			}
		}
	}

	public void ResetGameData()
	{
		ResetDoc();
		// Both keys are deleted so the next CheckForLastStatus finds nothing to resume.
		PlayerPrefs.DeleteKey("GameData");
		PlayerPrefs.DeleteKey("lastMoveData");
		lastMoveData = string.Empty;
		currentMoveData = string.Empty;
		TBItemTable.ResetBuyCount();
	}

	public XElement createBombElement(int rowId, int columnId, int bomb)
	{
		// Row and col are compared as strings. Only the first match is updated, so a cell keeps a
		// single bomb element as long as bombs are added only through this method.
		var findedNode = GameDoc.Root.Elements("bomb")
		                         .Where(e => e.Attribute("row").Value == rowId.ToString() && e.Attribute("col").Value == columnId.ToString())
		                         .FirstOrDefault();

		if (findedNode == null)
		{
			XElement bombNode = new XElement("bomb");
			XAttribute row = new XAttribute("row", rowId.ToString());
			XAttribute col = new XAttribute("col", columnId.ToString());
			XAttribute number = new XAttribute("number", bomb.ToString());
			bombNode.Add(row);
			bombNode.Add(col);
			bombNode.Add(number);
			GameDoc.Root.Add(bombNode);
			findedNode = bombNode;
		} else
		{
			// An existing bomb keeps its element and position and only has its number replaced.
			findedNode.Attribute("number").SetValue(bomb.ToString());
		}
		return findedNode;
	}

	public XElement createBlockElement(int rowId, int columnId, TBBlockColorName blockColor)
	{
		var findedNode = GameDoc.Root.Elements("block")
		                         .Where(e => e.Attribute("row").Value == rowId.ToString() && e.Attribute("col").Value == columnId.ToString())
		                         .FirstOrDefault();
		if (findedNode == null)
		{
			XElement blockNode = new XElement("block");
			XAttribute row = new XAttribute("row", rowId.ToString());
			XAttribute col = new XAttribute("col", columnId.ToString());
			blockNode.Add(row);
			blockNode.Add(col);
			XElement color = new XElement("color");
			XAttribute colorValueName = new XAttribute("name", blockColor.ToString());
			color.Add(colorValueName);
			blockNode.Add(color);
			GameDoc.Root.Add(blockNode);
			return blockNode;
		} else
		{
			// For an existing block, only the color element's name attribute changes, stored as
			// the enum member's name.
			XElement colorNode = findedNode.Element("color");
			colorNode.Attribute("name").SetValue(blockColor.ToString());
			return findedNode;
		}
	}

	public void removeBombNode(int rowId, int columnId)
	{
		// Removes every bomb element at that cell and does nothing if there is none.
		GameDoc.Root.Elements("bomb")
               .Where(e => e.Attribute("row").Value == rowId.ToString() && e.Attribute("col").Value == columnId.ToString())
               .Remove();
	}

	void OnApplicationFocus(bool Focus)
	{
		if (!Focus)
		{
			// Saves only on losing focus with at least one window open, since SaveData peeks that
			// stack.
			if (TBGameController.instance.WindowStack.Count > 0)
			{
				SaveData();
			}
		}
	}

	public void SaveData()
	{
        GameObject gameWindow = TBGameController.instance.WindowStack.Peek();
		// Writes only while a TBGamePlay instance exists. The mode and drop timers are copied into
		// the document before serializing, so they are restored along with it.
		if (TBGamePlay.instance != null)
		{
			GameDoc.Root.Element("currentMode").Attribute("modeId").SetValue(((int)TBGamePlay.GamePlayMode).ToString());				
			GameDoc.Root.Element("dropBlock").Attribute("time").SetValue(TBBlockTrayManager.instance.blockDropTime);
			GameDoc.Root.Element("dropBlock").Attribute("timer").SetValue(TBBlockTrayManager.instance.blockDropTimer);
			GameDoc.Root.Element("dropBlock").Attribute("slowTimer").SetValue(TBBlockTrayManager.instance.slowTimer);
			PlayerPrefs.SetString("GameData", GameDoc.ToString());
			PlayerPrefs.SetString("lastMoveData", lastMoveData);
			currentMoveData = GameDoc.ToString();
		}
	}

	public JSONObject ExportData()
	{
		var datas = new Dictionary<string, object>();
		// Uses the same two keys as PlayerPrefs, so ImportData can read the result back.
		datas.Add("GameData", GameDoc.ToString());
		datas.Add("lastMoveData", lastMoveData);
		return new JSONObject(datas);
	}

	public void ImportData(JSONObject data)
	{
		if (data == null)
		{
			return;
		}

		// A missing key leaves the current document or lastMoveData unchanged, and whatever
		// results is then written to PlayerPrefs.
		if (data.Get("GameData") != null)
		{
			GameDoc = XDocument.Parse(data.GetString("GameData"));
		}
		if (data.Get("lastMoveData") != null)
		{
			lastMoveData = data.GetString("lastMoveData");
		}

		PlayerPrefs.SetString("GameData", GameDoc.ToString());
		PlayerPrefs.SetString("lastMoveData", lastMoveData);
	}

	public void SaveSuggestedObject(string data)
	{
		// Without the suggestedObject element the list is not saved.
		if (GameDoc.Root.Element("suggestedObject") == null)
		{
			return;
		}

		GameDoc.Root.Element("suggestedObject").Attribute("objectList").SetValue(data);
	}

	public void SaveSuggestedIndex(int index)
	{
		GameDoc.Root.Element("suggestedObject").Attribute("currentIndex").SetValue(index);
	}

	public void ResetStageInfo()
	{
		// Copies each stage goal count into the counter with the same index; goals past index 2
		// have no counter and are ignored.
		for (var i = 0; i < StageTable.currentStage.goalDatas.Count; i++)
		{
			SetRemainBlockCount(i, StageTable.currentStage.goalDatas[i].count);
		}
		// The move budget is the stage's action count plus the equipped cat's buff rounded down;
		// for example, 20 actions and a buff of 2.7 give 22.
		remainMoveCount = StageTable.currentStage.actionCount + Mathf.FloorToInt(CatTable.equipCat.buff_action_count);
	}
}
