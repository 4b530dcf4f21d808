/*
 * Stores the game mode passed to SetGameMode and refreshes the popup through _ApplyUI at that
 * point and whenever the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockPopup : MonoBehaviour {

    public Text txt_playCount;
    public Text txt_desc;

    TBGameMode mGameMode;

    private void OnEnable()
    {
        _ApplyUI();
    }

    void OnDisable()
    {
        
    }

    public void SetGameMode(TBGameMode gameMode)
    {
        mGameMode = gameMode;
        _ApplyUI();
    }

    void _ApplyUI()
    {
        
    }
}
