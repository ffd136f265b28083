/*
 * Shows a four-step meter: every off image stays visible, and on images are shown over them
 * according to the value.
 */
using UnityEngine;
using UnityEngine.UI;

public class PointerValueBehaviour : MonoBehaviour
{
    public Image off0;
    public Image off1;
    public Image off2;
    public Image off3;
    public Image on0;
    public Image on1;
    public Image on2;
    public Image on3;

    public void SetValue(int val)
    {
        off0.gameObject.SetActive(true);
        off1.gameObject.SetActive(true);
        off2.gameObject.SetActive(true);
        off3.gameObject.SetActive(true);
        // on0 is always shown; val 2 shows on0 to on2, and val 3 or more shows all four.
        on0.gameObject.SetActive(true);
        on1.gameObject.SetActive(val > 0);
        on2.gameObject.SetActive(val > 1);
        on3.gameObject.SetActive(val > 2);
    }
}
