/*
 * Keeps the label in step with the stored gold: whenever no change is pending and the shown value
 * differs from TBVariable.hasGold, it animates toward that value over 0.7 s.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldLabel : NumberLabel {
    private void Update()
    {
        if(!isChange && CurrentValue != TBVariable.hasGold)
        {
            SetValue(TBVariable.hasGold, 0.7f);
        }
    }
}
