/*
 * Prints the value padded to two digits, for example 5 as "05", between FrontStr and BackStr.
 */
using I2.Loc;
using UnityEngine;

public class SlowTimer : NumberLabel
{
    protected override void _SetLabelText()
    {
        text.text = string.Format("{0}{1:00}{2}", FrontStr, currentValue, BackStr);
    }
}
