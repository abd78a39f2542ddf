/*
 * Turns dialog script lines into DialogCommand objects, one line at a time. Markup can use English
 * or Chinese keywords and ASCII or full-width colons, and is matched by regular expressions built
 * once in the static constructor. ParseLine tries the patterns in a fixed order. It hands each
 * match to RemoveParsed and passes the inner text to a small Parse* helper through the inherited
 * textBetweenMarkUp field. Whatever remains in UnparsedLine at the end becomes a
 * ContentTextCommand. Part markers and branch markers update CurrentPart and State across lines,
 * and with OutputPart and TrimBranch they decide whether the rest of a line yields commands.
 * Choice lines are re-parsed by a second static parser to extract their plain text.
 */
using FileHelpers;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mutable wrapper for a piece of display text, shared by name-tag and content-text commands.
/// </summary>
public class TextHolder {
    public string Text;
}

/// <summary>
/// One substitution point inside a content text. Index and Length are positions in the unmodified
/// text, and Name is either a variable name or the literal "Name" for a player-name occurrence.
/// </summary>
public class VariableReplacement {
    public string Name;
    public int Index;
    public int Length;
}

public class DialogParser : LineParser {
    /// <summary>
    /// When true, PrintUnparsedLine logs UnparsedLine before each parse step, so one line can log
    /// several times as its markup is consumed.
    /// </summary>
    public bool DebugAllowed;

    /// <summary>
    /// Sections a script can be in. Content is the first member and therefore the default for
    /// CurrentPart and OutputPart.
    /// </summary>
    public enum Part {
        Content,
        Preview,
        Header,
        Footer,
    }

    /// <summary>
    /// Branch bookkeeping that persists from line to line; ParseLine reads and writes it for
    /// letter, score and variable branches.
    /// </summary>
    public DialogParserState State = new DialogParserState();

    /// <summary>
    /// Changed only by part-control markers in ParseLine; after a part opens, only the matching End
    /// marker returns it to Content.
    /// </summary>
    public DialogParser.Part CurrentPart {
        get; private set;
    }

    /// <summary>
    /// Only lines whose CurrentPart equals this value get past the part check and produce comment,
    /// branch, choice and content commands; part markers themselves are emitted regardless.
    /// </summary>
    public DialogParser.Part OutputPart;

    /// <summary>
    /// When true, lines outside the branch that State reports as selected stop being parsed right
    /// after the branch markers are handled.
    /// </summary>
    public bool TrimBranch;

    /// <summary>
    /// Invoked without a null check whenever a score branch marker is parsed, so it must be
    /// assigned before such lines arrive.
    /// </summary>
    public Func<int> GetCurrentScore;
    /// <summary>
    /// Invoked with the branch variable's name for every variable branch marker, so it must be
    /// assigned before such lines arrive; the result is compared to the marker's value by string
    /// equality.
    /// </summary>
    public Func<string, string> GetVariableValue;

    private static Regex commentRegex;
    private static Regex partControlRegex;
    private static Regex choiceRegex;
    private static Regex branchRegex;
    private static Regex branchForScoreRegex;
    private static Regex branchForVariableRegex;
    private static Regex badEndingRegex;
    private static Regex inputNameRegex;
    private static Regex inputBirthdayRegex;
    private static Regex inputBloodTypeRegex;
    private static Regex portraitActionRegex;
    private static Regex nameTagRegex;
    private static Regex imageRegex;
    private static Regex soundRegex;
    private static Regex playerNameRegex;
    private static Regex setVariableRegex;
    private static Regex getVariableRegex;

    static DialogParser() {
        // Separate parser used only by GetChoiceText; its fields keep their defaults, so it parses
        // as if in the Content part with no trimming and no debug logging.
        choiceTextParser = new DialogParser();

        // Example: "Comment: check later" captures " check later"; the capture runs to the end of
        // the line.
        string commentPattern = @"\b(Comment|注釋|注释)[:：](?<Comment>.*)";
        commentRegex = new Regex(commentPattern, RegexOptions.ExplicitCapture);

        string previewPattern = @"(?<Preview>Preview|預告|预告)";
        string headerPattern = @"(?<Header>Header|頁首|頁眉|页眉)";
        string footerPattern = @"(?<Footer>Footer|頁尾|頁腳|页脚)";
        // Example: "Header:" opens a header, and "Header End:" or "頁首完：" closes it; the trailing
        // .* makes the match run to the end of the line.
        string partControlPattern = string.Format(@"\b({0}|{1}|{2})(?<End>( End|完))?[:：].*", previewPattern, headerPattern, footerPattern);
        partControlRegex = new Regex(partControlPattern, RegexOptions.ExplicitCapture);

        // Example: "A+5:" gives Choice "A" and Score "+5"; "B:" gives an empty Score.
        string choicePattern = @"\b(?<Choice>A|B|C)(?<Score>(\+|-)\d+)?[:：]";
        choiceRegex = new Regex(choicePattern, RegexOptions.ExplicitCapture);

        // The lookbehind keeps the inner "[" of a double-bracket name tag such as "[[A]]" from
        // being read as a branch marker.
        string branchPattern = @"(?<!\[)\[((?<Branch>A|B|C)|(?<Join>Join|合))\]";
        branchRegex = new Regex(branchPattern, RegexOptions.ExplicitCapture);

        // Example: "[Score+10]" is a branch with Score "+10", and "[Score Join]" or "[分合]" ends
        // the score branches.
        string branchForScorePattern = @"(?<!\[)\[((?<Branch>Score|分)(?<Score>(\+|-)\d+)?|(?<JoinSubject>Score|分)\s*(?<Join>Join|合))\]";
        branchForScoreRegex = new Regex(branchForScorePattern, RegexOptions.ExplicitCapture);

        // Example: "[Mood=happy]" gives Branch "Mood" and Value "happy", and "[Mood Join]" ends
        // the variable branches. The "=" is required for a branch, so "[A]" cannot match here.
        string branchForVariablePattern = @"(?<!\[)\[((?<Branch>\w+)(=(?<Value>[\s\w]*))|(?<JoinSubject>\w+?)\s*(?<Join>Join|合))\]";
        branchForVariableRegex = new Regex(branchForVariablePattern, RegexOptions.ExplicitCapture);

        string badEndingPattern = @"\bEnd[:：]";
        badEndingRegex = new Regex(badEndingPattern, RegexOptions.ExplicitCapture);

        string inputNamePattern = @"\b(Name|名字)[:：](?<DefaultName>.*)";
        inputNameRegex = new Regex(inputNamePattern, RegexOptions.ExplicitCapture);

        string inputBirthdayPattern = @"\b(Birthday|生日)[:：].*";
        inputBirthdayRegex = new Regex(inputBirthdayPattern, RegexOptions.ExplicitCapture);

        string inputBloodTypePattern = @"\b(BloodType|血型)[:：].*";
        inputBloodTypeRegex = new Regex(inputBloodTypePattern, RegexOptions.ExplicitCapture);

        // Balancing groups pair "<<" only with ">>" and "《" only with "》"; the two conditionals
        // make the match fail if an opener is left unclosed.
        string actionPattern = @"((?'Op1'<<)|(?'Op2'《))(?<Content>.*?)((?'En1-Op1'>>)|(?'En2-Op2'》))(?(Op1)(?!))(?(Op2)(?!))";
        portraitActionRegex = new Regex(actionPattern, RegexOptions.ExplicitCapture);

        // "[[Name]]" or "【Name】" is a name tag. An asterisk just inside both ends, as in
        // "[[*Name*]]", sets Silence, and \k<Op> requires the same marker before the closer.
        string tagPattern = @"((?'Op1'\[\[)|(?'Op2'【))(?<Op>(?<Silence>\*)?)(?<Content>.*?)\k<Op>((?'En1-Op1'\]\])|(?'En2-Op2'】))(?(Op1)(?!))(?(Op2)(?!))";
        nameTagRegex = new Regex(tagPattern, RegexOptions.ExplicitCapture);

        // "<+name+>" is a CG, "<#name#>" a lens and "<name>" a background, with the full-width
        // brackets as alternatives. The lookahead keeps a lone "<" from starting on a "<<"
        // portrait action.
        string imagePattern = @"((?'Op1'<(?!<))|(?'Op2'＜))(?<Op>(?<CG>\+)|(?<Lens>#)|(?<Background>))(?<ImageName>.*?)\k<Op>((?'En1-Op1'>)|(?'En2-Op2'＞))(?(Op1)(?!))(?(Op2)(?!))";
        imageRegex = new Regex(imagePattern, RegexOptions.ExplicitCapture);

        // "/name/" is music and "/+name+/" a sound effect. A "#" before the closing "+", as in
        // "/+door#+/", gives SoundName "door" with Once set.
        string soundPattern = @"/(?<Op>(?<SoundEffect>\+)|(?<Music>))(?<SoundName>.*?)(?(SoundEffect)(?<Once>#)?)\k<Op>/";
        soundRegex = new Regex(soundPattern, RegexOptions.ExplicitCapture);

        // Occurrences of the player's name, in English or Chinese, that ParseContentText records
        // as replacements and ParsePortraitAction uses to flag the player.
        string playerNamePattern = @"\bAlice\b|愛麗絲|爱丽丝";
        playerNameRegex = new Regex(playerNamePattern, RegexOptions.ExplicitCapture);

        // Example: "{Mood=happy}" sets Mood to "happy"; the value may be empty, as in "{Mood=}".
        string setVariablePattern = @"{(?<Name>\w+)=(?<Value>\w*)}";
        setVariableRegex = new Regex(setVariablePattern, RegexOptions.ExplicitCapture);

        // Example: "{Mood}" in content text becomes a replacement named "Mood".
        string getVariablePattern = @"{(?<Name>\w+)}";
        getVariableRegex = new Regex(getVariablePattern, RegexOptions.ExplicitCapture);
    }

    protected override void ParseLine() {
        bool badEnding = false;
        bool withNameTag = false;
        Match match;

        // Comments are consumed in every part, but a CommentCommand is added only when the current
        // part is the output part.
        if (Match(commentRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["Comment"].Value;
            RemoveParsed(match);

            if (OutputPart == CurrentPart) {
                ParseComment();
            }
        }

        // Part markers run before the output check, so part boundaries are tracked and emitted
        // even while other parts are being skipped.
        if (Match(partControlRegex, out match)) {
            PrintUnparsedLine();
            RemoveParsed(match);
            // In Content, an End marker is consumed with no effect and only an opening marker
            // switches parts.
            if (CurrentPart == Part.Content) {
                if (!match.Groups["End"].Success) {
                    if (match.Groups["Preview"].Success) {
                        CurrentPart = Part.Preview;
                        AddCommand(new PreviewCommand());
                    } else {
                        if (match.Groups["Header"].Success) {
                            CurrentPart = Part.Header;
                            AddCommand(new HeaderCommand());
                        } else {
                            if (match.Groups["Footer"].Success) {
                                CurrentPart = Part.Footer;
                                AddCommand(new FooterCommand());
                            }
                        }
                    }
                }
            } else {
                // Inside a part, only the End marker for that same part switches back; any other
                // marker is consumed and ignored.
                if (CurrentPart == Part.Preview) {
                    if (match.Groups["Preview"].Success && match.Groups["End"].Success) {
                        CurrentPart = Part.Content;
                        AddCommand(new EndPreviewCommand());
                    }
                } else {
                    if (CurrentPart == Part.Header) {
                        if (match.Groups["Header"].Success && match.Groups["End"].Success) {
                            CurrentPart = Part.Content;
                            AddCommand(new EndHeaderCommand());
                        }
                    } else {
                        if (CurrentPart == Part.Footer && match.Groups["Footer"].Success && match.Groups["End"].Success) {
                            CurrentPart = Part.Content;
                            AddCommand(new EndFooterCommand());
                        }
                    }
                }
            }
        }

        // Everything past this point applies only to lines in the part selected by OutputPart.
        if (OutputPart != CurrentPart) {
            return;
        }

        // Letters A, B and C map to branch indexes 0, 1 and 2, and Join resets Branch and
        // ChosenBranch to -1.
        if (Match(branchRegex, out match)) {
            PrintUnparsedLine();
            RemoveParsed(match);
            if (match.Groups["Branch"].Success) {
                String letter = match.Groups["Branch"].Value;
                if (letter == "A") {
                    State.IsBranching = true;
                    State.Branch = 0;
                    ParseBranch(0);
                } else {
                    if (letter == "B") {
                        State.IsBranching = true;
                        State.Branch = 1;
                        ParseBranch(1);
                    } else {
                        if (letter == "C") {
                            State.IsBranching = true;
                            State.Branch = 2;
                            ParseBranch(2);
                        }
                    }
                }
            } else {
                if (match.Groups["Join"].Success) {
                    State.IsBranching = false;
                    State.Branch = -1;

                    // remove the choosenIndex
                    State.ChosenBranch = -1;

                    AddCommand(new JoinBranchCommand());
                }
            }
        }

        // Branch markers are handled before this check, so the markers of unselected branches are
        // still emitted and still update State.
        if (TrimBranch && !State.IsMatchBranch()) {
            return;
        }

        // The choice letter and optional score are consumed here; ParseMultipleChoice then takes
        // the rest of the line as the choice.
        if (Match(choiceRegex, out match)) {
            PrintUnparsedLine();

            // only take the Score part
            textBetweenMarkUp = match.Groups["Score"].Value;
            RemoveParsed(match);

            string letter = match.Groups["Choice"].Value;
            // Choices are expected in order A, B, C: A opens the set with
            // AddMultipleChoicesCommand and C closes it with ReadyMultipleChoicesCommand, so a set
            // has at most three choices.
            if (letter == "A") {
                AddCommand(new AddMultipleChoicesCommand());
                ParseMultipleChoice(0);
            }
            else if (letter == "B") {
                ParseMultipleChoice(1);
            }
            else if (letter == "C") {
                ParseMultipleChoice(2);
                AddCommand(new ReadyMultipleChoicesCommand());
            }
        }

        if (Match(branchForScoreRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["Score"].Value;
            RemoveParsed(match);
            if (match.Groups["Branch"].Success) {
                BranchForScoreCommand c = ParseBranchForScore();

                State.IsBranchingForScore = true;
                // After a join the counter is -1, so the first score branch after it is numbered
                // 0, the next 1, and so on.
                State.BranchForScore++;

                State.CurrentScore = GetCurrentScore();
                State.BranchScore = c.Score;

                // The first branch whose threshold the current score reaches wins. Example: with
                // score 12, "[Score+10]" is chosen as branch 0, and a later "[Score+5]" does not
                // replace it.
                if (State.ChosenBranchForScore == -1 && State.CurrentScore >= State.BranchScore) {
                    State.ChosenBranchForScore = State.BranchForScore;
                }
            } else {
                if (match.Groups["Join"].Success) {
                    State.IsBranchingForScore = false;
                    State.BranchForScore = -1;

                    State.ChosenBranchForScore = -1;

                    AddCommand(new JoinBranchForScoreCommand());
                }
            }
        }

        if (TrimBranch && !State.IsMatchBranchForScore()) {
            return;
        }

        // Like score branches, but the variable's current value must equal the branch value.
        // Example: with Mood "happy", "[Mood=sad]" is branch 0 and not chosen, then "[Mood=happy]"
        // is branch 1 and chosen.
        if (Match(branchForVariableRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["Value"].Value;
            RemoveParsed(match);
            if (match.Groups["Branch"].Success) {
                string name = match.Groups["Branch"].Value;

                BranchForVariableCommand c = ParseBranchForVariable(name);

                State.IsBranchingForVariable = true;
                State.BranchForVariable++;

                State.CurrentValue = GetVariableValue(name);
                State.BranchValue = c.Value;

                if (State.ChosenBranchForVariable == -1 && State.CurrentValue == State.BranchValue) {
                    State.ChosenBranchForVariable = State.BranchForVariable;
                }
            } else {
                if (match.Groups["Join"].Success) {
                    State.IsBranchingForVariable = false;
                    State.BranchForVariable = -1;

                    State.ChosenBranchForVariable = -1;

                    AddCommand(new JoinBranchForVariableCommand());
                }
            }
        }

        // Below this point markup is consumed in a fixed order: ending flag, inputs, portrait
        // actions, a single name tag, images, sounds, variable assignments, and finally the
        // remaining text.
        if (TrimBranch && !State.IsMatchBranchForVariable()) {
            return;
        }

        //-----------------------------------

        if (Match(badEndingRegex, out match)) {
            PrintUnparsedLine();

            RemoveParsed(match);
            // Only flagged here; the BadEndingCommand is added at the end so it follows the line's
            // content text.
            badEnding = true;
        }

        if (Match(inputNameRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["DefaultName"].Value;
            RemoveParsed(match);

            ParseInputName();
        }

        if (Match(inputBirthdayRegex, out match)) {
            PrintUnparsedLine();

            RemoveParsed(match);

            ParseInputBirthday();
        }

        if (Match(inputBloodTypeRegex, out match)) {
            PrintUnparsedLine();

            RemoveParsed(match);

            ParseInputBloodType();
        }

        // Loops so that a line may carry several portrait actions; each is consumed before the
        // next search.
        while (Match(portraitActionRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["Content"].Value;
            RemoveParsed(match);

            ParsePortraitAction();
        }

        // Uses if, not while, so only the first name tag on a line is parsed.
        if (Match(nameTagRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["Content"].Value;
            RemoveParsed(match);

            // An asterisk-marked tag still sets the displayed name, but it adds no
            // PortraitCommand.
            bool withPortraitCommand = !match.Groups["Silence"].Success;

            withNameTag = true;

            ParseNameTag(withPortraitCommand);
        }

        while (Match(imageRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["ImageName"].Value;
            RemoveParsed(match);

            if (match.Groups["CG"].Success) {
                ParseCG();
            } else if (match.Groups["Lens"].Success) {
                ParseLens();
            } else if (match.Groups["Background"].Success) {
                ParseBackground();
            }
        }

        while (Match(soundRegex, out match)) {
            PrintUnparsedLine();

            textBetweenMarkUp = match.Groups["SoundName"].Value;
            RemoveParsed(match);

            if (match.Groups["SoundEffect"].Success) {
                bool once = match.Groups["Once"].Success;
                ParseSoundEffect(once);
            } else if (match.Groups["Music"].Success) {
                ParseMusic();
            }
        }

        // Handled before content text so that assignments never reach the text, while "{Name}"
        // references stay in it for ParseContentText.
        while (Match(setVariableRegex, out match)) {
            PrintUnparsedLine();

            string name = match.Groups["Name"].Value;
            string value = match.Groups["Value"].Value;
            RemoveParsed(match);

            AddCommand(new SetVariableCommand {
                Name = name,
                Value = value
            });
        }

        // --- content text ---
        if (UnparsedLine.Length > 0) {
            PrintUnparsedLine();

            // Whatever markup is left unrecognized stays in this text.
            textBetweenMarkUp = UnparsedLine;

            UnparsedLine = string.Empty;

            // Lines without a name tag get a NameTagTextCommand whose text is not set, ahead of
            // their content.
            if (!withNameTag) {
                AddCommand(new NameTagTextCommand());
            }

            ParseContentText();
        }

        if (badEnding) {
            AddCommand(new BadEndingCommand());
        }
    }

    /// <summary>
    /// Logs the line as it currently stands, so successive calls show it shrinking as markup is
    /// consumed.
    /// </summary>
    private void PrintUnparsedLine() {
        if (DebugAllowed) {
            Debug.Log(string.Format("Parse {0}", UnparsedLine));
        }
    }

    private void ParseComment() {
        string comment = textBetweenMarkUp;

        CommentCommand command = new CommentCommand {
            CommentText = comment,
        };

        AddCommand(command);
    }

    private void ParseInputName() {
        string defaultName = textBetweenMarkUp;

        InputNameCommand command = new InputNameCommand {
            DefaultName = defaultName,
        };

        AddCommand(command);
    }

    private void ParseInputBirthday() {
        InputBirthdayCommand command = new InputBirthdayCommand();

        AddCommand(command);
    }

    private void ParseInputBloodType() {
        InputBloodTypeCommand command = new InputBloodTypeCommand();

        AddCommand(command);
    }

    private void ParseMultipleChoice(int choice) {
        // int.Parse accepts the leading sign, so "+5" gives 5 and "-3" gives -3; an empty score
        // counts as 0, and a digit run too large for int throws OverflowException.
        int score = string.IsNullOrEmpty(textBetweenMarkUp) ? 0 : int.Parse(textBetweenMarkUp);
        string line = UnparsedLine;
        // Clearing the line makes the choice own the whole remaining line, so no later pattern in
        // ParseLine sees it. Line keeps the raw text with markup, and Text is the plain text.
        UnparsedLine = string.Empty;
        string text = GetChoiceText(line);

        MultipleChoiceCommand command = new MultipleChoiceCommand {
            Choice = choice,
            MultipleChoice = new MultipleChoice {
                Score = score,
                Line = line,
                Text = text,
            },
        };

        AddCommand(command);
    }

    private static DialogParser choiceTextParser;
    /// <summary>
    /// Parses the choice line with the shared static parser and returns the text of its first
    /// ContentTextCommand, or an empty string if there is none. One State object is shared by all
    /// calls.
    /// </summary>
    private static string GetChoiceText(string choiceLine) {
        DialogCommand[] choiceCommands = choiceTextParser.ParseLine(choiceLine);
        foreach (DialogCommand choiceCommand in choiceCommands) {
            if (choiceCommand is ContentTextCommand) {
                return (choiceCommand as ContentTextCommand).ContentText.Text;
            }
        }

        return string.Empty;
    }

    private void ParseBranch(int branch) {
        BranchCommand command = new BranchCommand {
            Branch = branch,
        };

        AddCommand(command);
    }

    private BranchForScoreCommand ParseBranchForScore() {
        int score = string.IsNullOrEmpty(textBetweenMarkUp) ? 0 : int.Parse(textBetweenMarkUp);

        BranchForScoreCommand command = new BranchForScoreCommand {
            Score = score,
        };

        AddCommand(command);

        return command;
    }

    private BranchForVariableCommand ParseBranchForVariable(string name) {
        string value = textBetweenMarkUp;

        BranchForVariableCommand command = new BranchForVariableCommand {
            Name = name,
            Value = value,
        };

        AddCommand(command);

        return command;
    }

    private void ParseCG() {
        string cg = textBetweenMarkUp;

        CGCommand command = new CGCommand {
            CGName = cg
        };

        AddCommand(command);
    }

    private void ParseLens() {
        string lens = textBetweenMarkUp;

        LensCommand command = new LensCommand {
            LensName = lens
        };

        AddCommand(command);
    }

    private void ParseBackground() {
        string background = textBetweenMarkUp;

        BackgroundCommand command = new BackgroundCommand {
            BackgroundName = background
        };

        AddCommand(command);
    }

    private void ParseSoundEffect(bool once) {
        string soundEffect = textBetweenMarkUp;

        SoundEffectCommand command = new SoundEffectCommand {
            SoundEffectName = soundEffect,
            Once = once
        };

        AddCommand(command);
    }

    private void ParseMusic() {
        string music = textBetweenMarkUp;

        MusicCommand command = new MusicCommand {
            MusicName = music
        };

        AddCommand(command);
    }

    private PortraitActionParser portraitActionParser = new PortraitActionParser();

    private void ParsePortraitAction() {
        string action = textBetweenMarkUp;
        PortraitCommand command = ParsePortraitAction(action);

        AddCommand(command);
    }

    private PortraitCommand ParsePortraitAction(string action) {
        // Only the first command the portrait parser returns is used.
        PortraitCommand command = (PortraitCommand)portraitActionParser.ParseLine(action)[0];

        string name = command.Name;
        // Whole name match, so a name that merely contains the player name is not treated as the
        // player.
        Match playerMatch = playerNameRegex.Match(name);
        bool isPlayer = playerMatch.Success && playerMatch.Length == name.Length;
        command.IsPlayer = isPlayer;

        return command;
    }

    private void ParseNameTag(bool withPortraitCommand) {
        string nameTag = textBetweenMarkUp;

        // The tag text is parsed like a portrait action, so its name becomes the displayed name
        // tag and its IsPlayer flag is copied to the name-tag command.
        PortraitCommand portraitCommand = ParsePortraitAction(nameTag);

        if (withPortraitCommand) {
            AddCommand(portraitCommand);
        }

        TextHolder nameTagText = new TextHolder {
            Text = portraitCommand.Name,
        };

        NameTagTextCommand nameTagTextCommand = new NameTagTextCommand {
            NameTagText = nameTagText,
            IsPlayer = portraitCommand.IsPlayer
        };

        AddCommand(nameTagTextCommand);
    }

    private void ParseContentText() {
        TextHolder contentText = new TextHolder {
            Text = textBetweenMarkUp,
        };

        // The text is kept unchanged; substitutions are described by position instead. Example:
        // "Hi Alice, {Mood}" yields "Name" at index 3, length 5, and "Mood" at index 10, length 6.
        List<VariableReplacement> replacements = new List<VariableReplacement>();

        foreach (Match match in getVariableRegex.Matches(textBetweenMarkUp)) {
            replacements.Add(new VariableReplacement {
                Name = match.Groups["Name"].Value,
                Index = match.Index,
                Length = match.Length,
            });
        }

        foreach (Match match in playerNameRegex.Matches(textBetweenMarkUp)) {
            replacements.Add(new VariableReplacement {
                Name = "Name",
                Index = match.Index,
                Length = match.Length,
            });
        }

        // Variable and player-name matches are collected in separate passes, so sorting by Index
        // puts them in the order they appear in the text.
        replacements.Sort((x, y) => x.Index.CompareTo(y.Index));

        ContentTextCommand contentTextCommand = new ContentTextCommand {
            ContentText = contentText,
            Replacements = replacements,
        };

        AddCommand(contentTextCommand);
    }
}
