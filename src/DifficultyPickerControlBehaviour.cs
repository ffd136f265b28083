/*
 * Cycles a label through three difficulty names. Up and Down wrap around the list, and
 * DifficultyChanged is raised whenever SetValue stores a new name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyPickerControlBehaviour : MonoBehaviour
{
    public Text text;
    public Button up;
    public Button down;

    List<string> difficulties;
    string difficulty;

    public event EventHandler<DifficultyChangeEventArgs> DifficultyChanged;

    void Start()
    {
        difficulties = new List<string>() { "easy", "medium", "hard" };
    }

    public void Down()
    {
        // FindIndex returns -1 while no difficulty is set yet. Down then picks the last entry
        // ("hard") and Up picks the first ("easy").
        int index = difficulties.FindIndex((string o) => { return o == difficulty; });

        if (index > 0)
            index -= 1;
        else
            index = difficulties.Count - 1;

        SetValue(difficulties[index]);
    }

    public void Up()
    {
        int index = difficulties.FindIndex((string o) => { return o == difficulty; });

        if (index < difficulties.Count - 1)
            index += 1;
        else
            index = 0;

        SetValue(difficulties[index]);
    }

    public void SetValue(string val)
    {

        // Setting the current value again neither updates the label nor raises the event.
        if (val != difficulty)
        {
            difficulty = val;
            text.text = difficulty;

            var handler = DifficultyChanged;
            if (null != handler)
            {
                handler(this, new DifficultyChangeEventArgs() { Difficulty = difficulty });
            }
        }
    }

    /// <summary>
    /// Hides or shows both arrow buttons; the label and SetValue are unaffected.
    /// </summary>
    public void SetChangingEnable(bool enable)
    {
        up.gameObject.SetActive(enable);
        down.gameObject.SetActive(enable);
    }
}
