using UnityEngine;
using UnityEngine.UI;

public class SkySelecter : MonoBehaviour {

    /// <summary>
    /// 일반모드 / 스테이지 모드 배경 바꾸는 클래스.
    /// </summary>
    public Image sky;
    public Sprite normalSky;
    public Sprite stageSky;

	// Use this for initialization
	void Start () {

        // Every mode other than normal gets the stage sky. The mode is read only in Start, so a
        // later change does not swap the sprite.
        if(TBGamePlay.GamePlayMode == TBGameMode.normal)
        {
            sky.sprite = normalSky;
        }
        else
        {
            sky.sprite = stageSky;
        }
	}
	

}
