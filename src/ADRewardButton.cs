/*
 * Shows the current ad reward product as a gold amount, a countdown text and a fill bar, and lets
 * the player watch a rewarded ad once the countdown has run out. OnEnable starts a coroutine that
 * refreshes the countdown once a second and also calls ApplyUI for an immediate refresh that
 * includes the reward text; OnDisable stops the coroutine. A click checks the product's remaining
 * time, shows the ad through ADManager and, on success, adds the reward to the shared gold and ad
 * counters before refreshing the display.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class ADRewardButton : MonoBehaviour
{
    /// <summary>
    /// 보상 골드
    /// </summary>
    public Text reward;
    /// <summary>
    /// 남은 시간
    /// </summary>
    public Image slider;
    /// <summary>
    /// 남은 시간
    /// </summary>
    public Text time;
    /// <summary>
    /// 보상받을때
    /// </summary>
    public SkeletonGraphic goldEffect;

    private void OnEnable()
    {
        // Started by name so that the string form of StopCoroutine in OnDisable can stop it; the
        // refresh loop therefore runs only while the object is enabled.
        StartCoroutine("UpdateTime");
        ApplyUI();
    }

    private void OnDisable()
    {
        StopCoroutine("UpdateTime");
    }

    private void Start()
    {
        // 시작하자마자 광고 불러오기 실행
        Singleton<ADManager>.Instance.LoadMTGRewardVideo();
    }

    /// <summary>
    /// Repeats ApplyUI's time and bar logic every second without touching the reward text; a null
    /// product shows "Complete" with a full bar.
    /// </summary>
    private IEnumerator UpdateTime()
    {
        while (true)
        {
            ADProduct product = ADProductTable.GetCurrentProduct();
            if (product != null)
            {
                float remain = product.GetReaminTime();
                if (remain > 0)
                {
                    // Minutes and seconds of the remaining time, e.g. remain 125.4 gives 2 and 5,
                    // shown as "02:05".
                    time.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(remain / 60), Mathf.FloorToInt(remain % 60));
                    // The bar fills as the wait passes: with delay_time 300 and 125.4 seconds
                    // left, fillAmount is 1 - 0.418 = 0.582.
                    slider.fillAmount = 1f - (remain / product.delay_time);
                }
                else
                {
                    time.text = I2.Loc.ScriptLocalization.Get("Accept_Reward");
                    slider.fillAmount = 1;
                }
            }
            else
            {
                time.text = "Complete";
                slider.fillAmount = 1;
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// UI 적용
    /// </summary>
    public void ApplyUI()
    {
        ADProduct product = ADProductTable.GetCurrentProduct();
        if (product != null)
        {
            reward.text = string.Format("+{0}", product.rewardItem.reward_value);
            float remain = product.GetReaminTime();
            if (remain > 0)
            {
                time.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(remain / 60), Mathf.FloorToInt(remain % 60));
                slider.fillAmount = 1f - (remain / product.delay_time);
            }
            else
            {
                time.text = I2.Loc.ScriptLocalization.Get("Accept_Reward");
                slider.fillAmount = 1;
            }
        }
        else
        {
            reward.text = string.Empty;
            time.text = "Complete";
            slider.fillAmount = 1;
        }
    }
    
    /// <summary>
    /// 광고 호출
    /// </summary>
    public void OnClickGetButton()
    {
        if (TBInputManager.instance.canInput(0.1f))
        {
            ADProduct product = ADProductTable.GetCurrentProduct();
            // Only a product whose wait is over may be claimed; otherwise the fail sound plays and
            // no ad is shown.
            if (product != null && product.GetReaminTime() <= 0)
            {
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString(), false);
                // The callback closes over product, so the gold granted is the reward of the
                // product that was current when the button was pressed.
                Singleton<ADManager>.Instance.ShowRewardAD((success) =>
                {
                    if (success)
                    {
                        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_buy.ToString(), false);
                        TBVariable.adShowTime = Timef.time;
                        TBVariable.adShowCount++;
                        TBVariable.hasGold += product.rewardItem.reward_value;
                        goldEffect.gameObject.SetActive(true);
                        goldEffect.AnimationState.SetAnimation(0, "animation", false);
                        // Re-reads the current product after the counters change, so the reward
                        // text, countdown and bar follow whatever product is current now.
                        ApplyUI();
                    }
                    else
                    {
                        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_fail.ToString(), false);
                    }
                });
            }
            else
            {
                SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_fail.ToString(), false);
            }
        }
    }

    /// <summary>
    /// 광고 보상 리스트
    /// </summary>
    public void OnClickListButton()
    {
        if (TBInputManager.instance.canInput(0.1f))
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.btn_main.ToString(), false);
            TBGameController.instance.SpawnUIScreen(TBWindowType.ADRewardList, true);
        }
    }                    
}
