/*
 * Serializable value type holding one choice's integer score, its line string and its text.
 */
using System;


[Serializable]
public struct MultipleChoice
{
    public int Score;
    public string Line;
    public string Text;
}
