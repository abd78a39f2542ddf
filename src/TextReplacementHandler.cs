using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Writes variable values into the command's TextHolder in place, so a handler run after it on
/// the same command shows the replaced text. A name with no value is left as written.
/// </summary>
public class TextReplacementHandler : DefaultDialogCommandHandler {
    public Func<string, string> GetVariableValue;

    public override IEnumerator SetNameTagText(TextHolder textHolder, bool isPlayer) {
        if (isPlayer) {
            string value = GetVariableValue("Name");
            if (value != null) {
                textHolder.Text = value;
            }
        }
        yield break;
    }

    public override IEnumerator SetContentText(TextHolder textHolder, List<VariableReplacement> replacements) {
        // From the last span back, so the indices of the earlier spans still hold.
        for (int i = replacements.Count - 1; i >= 0; i--) {
            VariableReplacement replacement = replacements[i];
            string value = GetVariableValue(replacement.Name);
            if (value != null) {
                textHolder.Text = textHolder.Text.Remove(replacement.Index, replacement.Length).Insert(replacement.Index, value);
            }
        }
        yield break;
    }
}
