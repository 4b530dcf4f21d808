/*
 * Builds the grid of board cells from the TBBlock children of blockBoard and keeps them in
 * BlockList. InitializeBlocks works out each cell's row and column from its layout position and
 * names it. It shades a checkerboard, then either restores color and bomb from the saved game
 * document or registers an empty cell in it. ReInitializeBlocks later resets every listed cell and
 * its bomb, and clears the saved block colors and bomb entries so a new round can run on the same
 * grid.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

public class TBBlockManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; later instances leave it pointing at the first one.
    /// </summary>
    public static TBBlockManager instance;

    public Transform blockBoard;

    /// <summary>
    /// Padding, CellSize and Spacing are in the board's anchored-position units and must match the
    /// layout the cells were placed with, since row and column ids are derived from them.
    /// </summary>
    public Vector2 Padding = Vector2.one;
    public Vector2 CellSize = Vector2.one;
    public Vector2 Spacing = Vector2.one;
    public int TotalRows = 8;
    public int TotalColumns = 8;
    public List<TBBlock> BlockList = new List<TBBlock>();

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    public int GetColumnID(TBBlock target)
    {
        // Stored ids win once a block has data, so the position math runs only for blocks not yet
        // set up.
        if (target.blockData != null)
            return target.blockData.columnId;

        // Inverts the layout x = Padding.x + CellSize.x/2 + col*(CellSize.x+Spacing.x); with cell
        // 100, spacing 10 and padding 20, x = 290 gives (290-50-20)/110 = 2, and rounding absorbs
        // small placement drift.
        return Mathf.RoundToInt((target.GetComponent<RectTransform>().anchoredPosition.x - CellSize.x / 2 - Padding.x) / (CellSize.x + Spacing.x));
    }

    public int GetRowID(TBBlock target)
    {
        if (target.blockData != null)
            return target.blockData.rowId;

        // Same inversion for rows; y is negated because rows run downward from the top at negative
        // anchored y.
        return Mathf.RoundToInt((-target.GetComponent<RectTransform>().anchoredPosition.y - CellSize.y / 2 - Padding.y) / (CellSize.y + Spacing.y));
    }

    public void InitializeBlocks()
    {
        // Inactive children are skipped by default, so only active cells become blocks.
        TBBlock[] blockArr = blockBoard.GetComponentsInChildren<TBBlock>();
        for (int i = 0; i < blockArr.Length; i++)
        {
            if (blockArr[i])
            {
                int rowID = GetRowID(blockArr[i]);
                int columnID = GetColumnID(blockArr[i]);
                // Row-major index: row 2, column 3 on an 8-column board gives 19.
                int index = rowID * TotalColumns + columnID;
                blockArr[i].name = "Block_" + rowID + "_" + columnID;
                // Cells whose row plus column is even get the alternate sprite, giving a
                // checkerboard; the rest keep their own sprite.
                if ((rowID + columnID) % 2 == 0)
                {
                    blockArr[i].GetComponent<UnityEngine.UI.Image>().sprite = TBBlockColors.instance.BlockColorDic[TBBlockColorName.GRAY2].sprite;
                }

                TBBlockColorName colorName = TBBlockColorName.NONE;
                // Resuming: color and any bomb come from the saved document, matched by row and
                // col attributes; a cell with no saved block element stays NONE.
                if (TBGameDataManager.instance.PlayFromLastStatus)
                {
                    XElement root = TBGameDataManager.instance.GameDoc.Root;
                    XElement block = root.Elements("block").Where(o => o.Attribute("row").Value == rowID.ToString() && o.Attribute("col").Value == columnID.ToString()).FirstOrDefault();
                    XElement bomb = root.Elements("bomb").Where(o => o.Attribute("row").Value == rowID.ToString() && o.Attribute("col").Value == columnID.ToString()).FirstOrDefault();

                    TBBlockData blockData = new TBBlockData(index, rowID, columnID, colorName);
                    if (block != null)
                    {
                        colorName = Util.Parse<TBBlockColorName>(block.Element("color").Attribute("name").Value);
                        blockData.colorName = colorName;

                        // A bomb is restored only when the cell also has a saved block element.
                        if (bomb != null)
                        {
                            //Bomb process
                            TBBomb bombObj = TBGamePlay.instance.GetBomb();
                            bombObj.Show(blockArr[i], int.Parse(bomb.Attribute("number").Value));
                        }
                    }
                    blockArr[i].SetBlockData(blockData);
                    BlockList.Add(blockArr[i]);
                }
                else
                {
                    // New game: the cell starts empty and an empty entry is written to the
                    // document so later saves can update it.
                    blockArr[i].SetBlockData(new TBBlockData(index, rowID, columnID, colorName));
                    BlockList.Add(blockArr[i]);

                    TBGameDataManager.instance.createBlockElement(rowID, columnID, colorName);
                }
            }
        }
    }

    public void ReInitializeBlocks()
    {
        // Status, visible bomb and saved color are all reset per cell so nothing from the last
        // round survives.
        for (int i = 0; i < BlockList.Count; i++)
        {
            //1. Reset block
            BlockList[i].SetBlockStatus(TBBlockStatus.None);
            //2. Reset bomb
            if (BlockList[i].bombObj != null)
            {
                BlockList[i].bombObj.Hide();
            }

            //3. reset xmldata
            TBGameDataManager.instance.createBlockElement(BlockList[i].blockData.rowId, BlockList[i].blockData.columnId, TBBlockColorName.NONE);
        }
        // Removes every bomb element anywhere under the root in one pass, after the loop has
        // rewritten the block entries.
        TBGameDataManager.instance.GameDoc.Root.Descendants().Where(e => e.Name == "bomb").Remove();
    }
}
