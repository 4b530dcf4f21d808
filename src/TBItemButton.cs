/*
 * A shop button for one item type during play: it looks the item up in TBItemTable, shows its
 * current price, and enables itself only when the player has enough gold and the game is idle or
 * selecting an item. Remove and Clock act on the block tray at once and are charged through
 * ItemUse; other types are handed to TBGamePlay.SelectTBItem. Which buttons are visible depends on
 * the game mode.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 아이템 버튼
/// </summary>
public class TBItemButton : MonoBehaviour
{
    /// <summary>
    /// 아이템 타입
    /// </summary>
    public TBItem.ItemType itemType;
    /// <summary>
    /// 선택 아이콘
    /// </summary>
    public GameObject selectIcon;
    /// <summary>
    /// 아이템 아이콘
    /// </summary>
    public Image itemIcon;
    /// <summary>
    /// 활성화 아이콘
    /// </summary>
    public Sprite enableIcon;
    /// <summary>
    /// 비활성화 아이콘
    /// </summary>
    public Sprite disableIcon;
    /// <summary>
    /// 구매 버튼
    /// </summary>
    public Button button;
    /// <summary>
    /// 가격
    /// </summary>
    public Text priceText;

    /// <summary>
    /// 아이템 데이터
    /// </summary>
    public TBItem itemData
    {
        get
        {
            return TBItemTable.itemDatas[itemType];
        }
    }
    /// <summary>
    /// 아이템 현재 가격
    /// </summary>
    public int itemPrice
    {
        get
        {
            // The price grows with each purchase, e.g. price 100, increasePrice 50 and buyCount 2
            // give 100 + 50 × 2 = 200.
            return itemData.price + (itemData.increasePrice * itemData.buyCount);
        }
    }

    /// <summary>
    /// 활성화 여부
    /// </summary>
    public bool isEnable
    {
        set
        {
            m_isEnable = value;
            button.interactable = value;
            // Setting also updates the button's interactable state and icon, so the three stay in
            // step.
            itemIcon.sprite = value ? enableIcon : disableIcon;
        }
        get
        {
            return m_isEnable;
        }
    }
    private bool m_isEnable = true;

    private void Start()
    {
        RefreshUI();
    }
    /// <summary>
    /// UI 갱신
    /// </summary>
    public void RefreshUI()
    {
        // Clock is always shown, Remove only in stage mode, and every other type only outside
        // stage mode.
        switch (itemType)
        {
            case TBItem.ItemType.Clock:
                gameObject.SetActive(true);
                break;
            case TBItem.ItemType.Remove:
                gameObject.SetActive(TBGamePlay.GamePlayMode == TBGameMode.stage);
                break;
            default:
                gameObject.SetActive(TBGamePlay.GamePlayMode != TBGameMode.stage);
                break;
        }

        isEnable = TBVariable.hasGold >= itemPrice && (TBGamePlay.instance.gameStatus == TBGameStatus.Idle || TBGamePlay.instance.gameStatus == TBGameStatus.ItemSelect);
        priceText.text = itemPrice.ToString();
        selectIcon.SetActive(TBGamePlay.instance.IsSelectItem(this));
    }

    /// <summary>
    /// 버튼 클릭
    /// </summary>
    public void OnClickButton()
    {
        // Outside Idle and ItemSelect the click only plays the fail sound.
        if (TBGamePlay.instance.gameStatus == TBGameStatus.Idle || TBGamePlay.instance.gameStatus == TBGameStatus.ItemSelect)
        {
            if (TBInputManager.instance.canInput(0.1f))
            {
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString(), false);
                switch (itemType)
                {
                    case TBItem.ItemType.Remove:
                        TBBlockTrayManager.instance.NextBlock();
                        ItemUse(true);
                        break;
                    case TBItem.ItemType.Clock:
                        TBBlockTrayManager.instance.SlowBlock();
                        ItemUse(true);
                        break;
                    default:
                        // Other types are not charged here; the button is passed to TBGamePlay as
                        // the selected item.
                        TBGamePlay.instance.SelectTBItem(this);
                        break;
                }
            }
        }
        else
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_fail.ToString(), false);
        }
    }

    /// <summary>
    /// 아이템 사용
    /// </summary>
    /// <param name="success"></param>
    public void ItemUse(bool success)
    {
        if (success)
        {
            // Gold is deducted before buyCount is raised, so the player pays the price shown, not
            // the next one.
            TBVariable.hasGold -= itemPrice;
            itemData.buyCount++;
            TBGamePlay.instance.UpdateGold();
        }

        // Called whether or not the use succeeded.
        TBGamePlay.instance.RefreshItemButton();
    }    
}
