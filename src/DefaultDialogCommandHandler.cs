/*
 * Implements IDialogCommandHandler with virtual empty methods, so a subclass overrides only the
 * commands it acts on. Plain methods return at once, and the coroutine methods are iterators that
 * end on their first step with nothing yielded.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Does nothing for every command; handlers override only what they show.
/// </summary>
public class DefaultDialogCommandHandler : IDialogCommandHandler {
    public virtual void SetPreview(bool v) {
    }

    public virtual void SetHeader(bool v) {
    }

    public virtual void SetFooter(bool v) {
    }

    /// <summary>
    /// The input methods return at once here; any waiting for the player must come from an
    /// override.
    /// </summary>
    public virtual void WaitForInputName(string defaultName) {
    }

    public virtual void WaitForInputBirthday() {
    }

    public virtual void WaitForInputBloodType() {
    }

    public virtual void SetBadEnding() {
    }

    public virtual void AddMultipleChoices() {
    }

    /// <summary>
    /// The choice number and its MultipleChoice are ignored unless a subclass overrides this.
    /// </summary>
    public virtual void SetChoice(int choice, MultipleChoice multipleChoice) {
    }

    public virtual void RaiseMultipleChoicesReady() {
    }

    public virtual void SetBranch(int branch) {
    }

    public virtual void JoinBranch() {
    }

    public virtual void SetBranchForScore(int score) {
    }

    public virtual void JoinBranchForScore() {
    }

    public virtual void SetBranchForVariable(string name, string value) {
    }

    public virtual void JoinBranchForVariable() {
    }

    /// <summary>
    /// yield break alone still makes this an iterator, so it returns an enumerator that finishes
    /// immediately, never null.
    /// </summary>
    public virtual IEnumerator SetCG(string cgName) {
        yield break;
    }

    public virtual IEnumerator SetLens(string lensName) {
        yield break;
    }

    public virtual IEnumerator SetBackground(string backgroundName) {
        yield break;
    }

    public virtual IEnumerator SetSoundEffect(string soundEffectName, bool once) {
        yield break;
    }

    public virtual IEnumerator SetMusic(string musicName) {
        yield break;
    }

    public virtual IEnumerator DoPortraitCommand(PortraitCommand portraitCommand) {
        yield break;
    }

    public virtual void SetVariable(string name, string value) {
    }

    public virtual IEnumerator SetNameTagText(TextHolder textHolder, bool isPlayer) {
        yield break;
    }

    public virtual IEnumerator SetContentText(TextHolder textHolder, List<VariableReplacement> replacements) {
        yield break;
    }
}
