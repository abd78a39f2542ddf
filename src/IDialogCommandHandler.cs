/*
 * Declares the dialog commands an implementer must handle: preview, header and footer toggles,
 * player input prompts, multiple choices, branching by index, score or variable, media, portraits,
 * variables and text. The media, portrait and text members return IEnumerator so a caller can
 * advance them step by step, while every other member returns void.
 */
using System.Collections;
using System.Collections.Generic;

public interface IDialogCommandHandler
{
    void SetPreview(bool v);
    void SetHeader(bool v);
    void SetFooter(bool v);

    void WaitForInputName(string defaultName);
    void WaitForInputBirthday();
    void WaitForInputBloodType();
    void SetBadEnding();

    void AddMultipleChoices();
    /// <summary>
    /// SetChoice pairs an integer choice index with a MultipleChoice value that carries that
    /// option's score, line and text.
    /// </summary>
    void SetChoice(int choice, MultipleChoice multipleChoice);
    void RaiseMultipleChoicesReady();

    void SetBranch(int branch);
    void JoinBranch();

    void SetBranchForScore(int score);
    void JoinBranchForScore();

    void SetBranchForVariable(string name, string value);
    void JoinBranchForVariable();

    IEnumerator SetCG(string cgName);
    IEnumerator SetLens(string lensName);
    IEnumerator SetBackground(string backgroundName);
    IEnumerator SetSoundEffect(string soundEffectName, bool once);
    IEnumerator SetMusic(string musicName);

    IEnumerator DoPortraitCommand(PortraitCommand portraitCommand);
    void SetVariable(string name, string value);

    IEnumerator SetNameTagText(TextHolder textHolder, bool isPlayer);
    IEnumerator SetContentText(TextHolder textHolder, List<VariableReplacement> replacements);
}
