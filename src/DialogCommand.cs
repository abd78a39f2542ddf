/*
 * Models each parsed script command as an object whose Do forwards its fields to one
 * IDialogCommandHandler method. Commands for flags, branches, choices, inputs and variables call
 * the handler inside an iterator, so the call happens on the first MoveNext, not when Do is
 * called. Commands for CG, lens, background, sound, music and text return the handler's own
 * enumerator, so the handler method runs when Do is called and the caller then steps its
 * coroutine. Start and end commands come in pairs that pass true and false to the same handler
 * method.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One command of a parsed script line; Do runs it through a handler as a coroutine.
/// </summary>
public abstract class DialogCommand {
    /// <summary>
    /// The result must be enumerated; for the iterator-based commands an unenumerated result means
    /// the handler is never called.
    /// </summary>
    public abstract IEnumerator Do(IDialogCommandHandler handler);
}

/// <summary>
/// Preview and EndPreview pass true and false to SetPreview; the header and footer pairs below work
/// the same way.
/// </summary>
public class PreviewCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetPreview(true);
        yield break;
    }
}

public class EndPreviewCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetPreview(false);
        yield break;
    }
}

public class HeaderCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetHeader(true);
        yield break;
    }
}

public class EndHeaderCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetHeader(false);
        yield break;
    }
}

public class FooterCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetFooter(true);
        yield break;
    }
}

public class EndFooterCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetFooter(false);
        yield break;
    }
}

/// <summary>
/// Branch is passed as parsed; JoinBranchCommand carries no value.
/// </summary>
public class BranchCommand : DialogCommand {
    public int Branch;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetBranch(Branch);
        yield break;
    }
}

public class JoinBranchCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.JoinBranch();
        yield break;
    }
}

public class BranchForScoreCommand : DialogCommand {
    public int Score;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetBranchForScore(Score);
        yield break;
    }
}

public class JoinBranchForScoreCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.JoinBranchForScore();
        yield break;
    }
}

/// <summary>
/// Name and Value go to the handler in that order, as in SetVariableCommand.
/// </summary>
public class BranchForVariableCommand : DialogCommand {
    public string Name;
    public string Value;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetBranchForVariable(Name, Value);
        yield break;
    }
}

public class JoinBranchForVariableCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.JoinBranchForVariable();
        yield break;
    }
}

public class AddMultipleChoicesCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.AddMultipleChoices();
        yield break;
    }
}

/// <summary>
/// The choice number and its MultipleChoice reach SetChoice together in one call.
/// </summary>
public class MultipleChoiceCommand : DialogCommand {
    public int Choice;
    public MultipleChoice MultipleChoice;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetChoice(Choice, MultipleChoice);
        yield break;
    }
}

public class ReadyMultipleChoicesCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.RaiseMultipleChoicesReady();
        yield break;
    }
}

public class BadEndingCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetBadEnding();
        yield break;
    }
}

/// <summary>
/// The handler is called and the command ends; any wait for the name has to happen inside the
/// handler.
/// </summary>
public class InputNameCommand : DialogCommand {
    public string DefaultName;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.WaitForInputName(DefaultName);
        yield break;
    }
}

public class InputBirthdayCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.WaitForInputBirthday();
        yield break;
    }
}

public class InputBloodTypeCommand : DialogCommand {
    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.WaitForInputBloodType();
        yield break;
    }
}

/// <summary>
/// No handler method takes a comment, so running it does nothing.
/// </summary>
public class CommentCommand : DialogCommand {
    public string CommentText;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        yield break;
    }
}

/// <summary>
/// No yield here, so SetCG runs as soon as Do is called and its enumerator becomes this command's.
/// </summary>
public class CGCommand : DialogCommand {
    public string CGName;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.SetCG(CGName);
    }
}

public class LensCommand : DialogCommand {
    public string LensName;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.SetLens(LensName);
    }
}

public class BackgroundCommand : DialogCommand {
    public string BackgroundName;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.SetBackground(BackgroundName);
    }
}

public class SoundEffectCommand : DialogCommand {
    public string SoundEffectName;
    /// <summary>
    /// Once is passed to SetSoundEffect unchanged.
    /// </summary>
    public bool Once;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.SetSoundEffect(SoundEffectName, Once);
    }
}

public class MusicCommand : DialogCommand {
    public string MusicName;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.SetMusic(MusicName);
    }
}

public class SetVariableCommand : DialogCommand {
    public string Name;
    public string Value;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        handler.SetVariable(Name, Value);
        yield break;
    }
}

/// <summary>
/// A line without a name tag gets an empty one.
/// </summary>
public class NameTagTextCommand : DialogCommand {
    /// <summary>
    /// The initializer runs per instance, so each command holds its own TextHolder.
    /// </summary>
    public TextHolder NameTagText = new TextHolder { Text = string.Empty };
    public bool IsPlayer;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.SetNameTagText(NameTagText, IsPlayer);
    }
}

public class ContentTextCommand : DialogCommand {
    public TextHolder ContentText;
    public List<VariableReplacement> Replacements;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        // Replacements reach the handler exactly as stored on the command.
        return handler.SetContentText(ContentText, Replacements);
    }
}
