/*
 * Component with empty Start and Update, adding no behaviour.
 */
using UnityEngine;

public class ProductPopup : MonoBehaviour
{


    private void Start()
    {
    }

    private void Update()
    {
    }
}
