/*
 * Marks which choices of a question have been picked by swapping each choice image between a
 * normal and a visited frame; any count above zero in ChoiceRecords.Choices counts as visited. The
 * array overload also shows a score icon for visited choices whose answer has a positive score.
 */
using UnityEngine;

public class ChooseButtonColorController : MonoBehaviour {
    public Color Normal;
    public Color Visited;
    public Sprite NormalFrame;
    public Sprite VisitedFrame;

    public UnityEngine.UI.Image[] Choice;
    public GameObject[] ScoreIcon;

    public void SetChoiceButtonsView(ChoiceRecords choiceRecords)
    {
        // Covers fixed indices 0 to 2, so Choice and Choices need at least three entries.
        Choice[0].sprite = GetChoiceButtonSprite(choiceRecords, 0);
        Choice[1].sprite = GetChoiceButtonSprite(choiceRecords, 1);
        Choice[2].sprite = GetChoiceButtonSprite(choiceRecords, 2);
    }

    public void SetChoiceButtonsView(ChoiceRecords choiceRecords, MultipleChoice[] answers)
    {
        // Runs to Choice.Length, so ScoreIcon, Choices and answers must be at least as long. A
        // visited choice with a score of zero or less leaves its icon as it was.
        for(int i = 0; i < Choice.Length; i ++)
        {
            if (choiceRecords != null && choiceRecords.Choices[i] > 0)
            {
                if (answers != null && answers[i].Score > 0 )
                {
                    ScoreIcon[i].SetActive(true);
                }
                Choice[i].sprite = VisitedFrame;
            }
            else
            {
                ScoreIcon[i].SetActive(false);
                Choice[i].sprite = NormalFrame;
            }
        }
    }

    Color GetChoiceButtonColor(ChoiceRecords choiceRecords, int choice)
    {
        if (choiceRecords != null && choiceRecords.Choices[choice] > 0)
        {
            return Visited;   
        }

        return Normal;
    }

    Sprite GetChoiceButtonSprite(ChoiceRecords choiceRecords, int choice)
    {
        if (choiceRecords != null && choiceRecords.Choices[choice] > 0)
        {
            return VisitedFrame;
        }
        return NormalFrame;
    }
}

[System.Serializable]
public class ChoiceRecords
{
    /// <summary>
    /// One pick count per choice, indexed like the Choice images.
    /// </summary>
    public int[] Choices;
}
