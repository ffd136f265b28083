/*
 * A two-state switch that shows onObject or offObject and raises ToggleSwitched only when the
 * value actually changes.
 */
using System;
using UnityEngine;

public class ToggleControlBehaviour : MonoBehaviour
{
    public GameObject offObject;
    public GameObject onObject;

    /// <summary>
    /// Starts false, so calling SetValue(false) first leaves both objects as they were set in the
    /// scene.
    /// </summary>
    bool value;

    public event EventHandler<ToggleSwitchEventArgs> ToggleSwitched;

    public void SetValue(bool val)
    {
        if (val != value)
        {
            value = val;

            onObject.SetActive(value);
            offObject.SetActive(!value);

            var handler = ToggleSwitched;
            if (null != handler)
            {
                handler(this, new ToggleSwitchEventArgs() { Value = value });
            }
        }
    }

    public void Switch()
    {
        SetValue(!value);
    }
}
