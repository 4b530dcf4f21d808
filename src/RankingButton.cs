/*
 * Shows the platform-specific leaderboard icon and opens the game service leaderboard on press.
 * Android gets icon_android, and every other platform gets icon_ios.
 */
using UnityEngine;

using SA.Common.Pattern;

public class RankingButton : MonoBehaviour {

    public GameObject icon_android;
    public GameObject icon_ios;

	void OnEnable()
	{
		icon_android.SetActive( Application.platform == RuntimePlatform.Android);
		icon_ios.SetActive( Application.platform != RuntimePlatform.Android);
	}

    public void OnLeaderBoardButtonPressed()
    {
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString());

            // When not connected, the press only starts a connection; the leaderboard opens on a
            // later press.
            if (UM_GameServiceManager.Instance.IsConnected)
            {
                UM_GameServiceManager.Instance.ShowLeaderBoardUI("rank_mode_2");
            }
            else
            {
                UM_GameServiceManager.Instance.Connect();
            }
        }
    }
}
