/*
 * Feeds single script lines to DialogParser and checks the commands each line becomes, in order
 * and field by field. It then runs those commands through CommandLogHandler and
 * TextReplacementHandler to check the text they build or rewrite. Parser state carries across
 * calls on one instance. Tests that rely on parts, branches or choices therefore feed their lines
 * in sequence through the same parser. ChooseButtonColorController is checked on its own, with
 * records and answers built by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DialogTests
{
    /// <summary>
    /// Parses each line in turn and steps every command's routine to its end at once. Whatever a
    /// routine yields is dropped rather than waited on or run, so only work done directly in Do
    /// counts.
    /// </summary>
    static void RunAll(IDialogCommandHandler handler, DialogParser parser, params string[] lines)
    {
        foreach (var line in lines)
        {
            foreach (var command in parser.ParseLine(line))
            {
                var routine = command.Do(handler);
                while (routine.MoveNext())
                {
                }
            }
        }
    }

    [Fact]
    public void ParseLine_ReadsEveryMarkupOfALine()
    {
        var commands = new DialogParser().ParseLine(
            "[[Felix Move OutOfLeft Left Happy Pose03 +Glasses -Blush Speak Fast Enter]] Hi {Club}, Alice! <Park> <+Kiss+> <#Rain#> /+Bell#+/ /Theme/ {Club=Drama}");
        // Commands come out in a fixed order by kind, with the content text last even though the
        // words come before the markups in the line. {Club=Drama} becomes a SetVariableCommand,
        // while {Club} stays in the text.
        Assert.Equal(new[] { typeof(PortraitCommand), typeof(NameTagTextCommand), typeof(BackgroundCommand), typeof(CGCommand), typeof(LensCommand),
            typeof(SoundEffectCommand), typeof(MusicCommand), typeof(SetVariableCommand), typeof(ContentTextCommand) }, commands.Select(x => x.GetType()));

        var portrait = (PortraitCommand)commands[0];
        Assert.Equal(("Felix", PortraitAction.Move, PortraitPosition.OutOfLeft, PortraitPosition.Left, "Happy", "Pose03"),
            (portrait.Name, portrait.Action, portrait.From, portrait.To, portrait.Mood, portrait.Pose));
        Assert.Equal(new[] { "Glasses" }, portrait.EquipList);
        Assert.Equal(new[] { "Blush" }, portrait.UnequipList);
        Assert.True(portrait.Speak && portrait.Fast && portrait.IsAppear && !portrait.IsDisappear && !portrait.IsPlayer);
        Assert.Equal("Park", ((BackgroundCommand)commands[2]).BackgroundName);
        Assert.Equal("Kiss", ((CGCommand)commands[3]).CGName);
        Assert.Equal("Rain", ((LensCommand)commands[4]).LensName);
        Assert.True(((SoundEffectCommand)commands[5]).Once);
        Assert.Equal("Bell", ((SoundEffectCommand)commands[5]).SoundEffectName);
        Assert.Equal("Theme", ((MusicCommand)commands[6]).MusicName);
        Assert.Equal(("Club", "Drama"), (((SetVariableCommand)commands[7]).Name, ((SetVariableCommand)commands[7]).Value));
        var content = (ContentTextCommand)commands[8];
        Assert.Equal("Hi {Club}, Alice!", content.ContentText.Text);
        // Offsets point into the kept text Hi {Club}, Alice!: {Club} starts at 3 and spans 6
        // chars. Alice is recorded under the Name variable and starts at 11, spanning 5.
        Assert.Equal(new[] { ("Club", 3, 6), ("Name", 11, 5) }, content.Replacements.Select(x => (x.Name, x.Index, x.Length)));
    }

    [Fact]
    public void ParseLine_NameTags_SilentTags_AndThePlayer()
    {
        var parser = new DialogParser();
        // A 【】 tag works as a name tag too. This name marks the player, who gets an Appear
        // portrait, while the longer 爱丽丝妈妈 and Alice's below do not.
        var player = parser.ParseLine("【爱丽丝】我来了。");
        Assert.True(((PortraitCommand)player[0]).IsPlayer);
        Assert.Equal(PortraitAction.Appear, ((PortraitCommand)player[0]).Action);
        Assert.True(((NameTagTextCommand)player[1]).IsPlayer);
        Assert.False(((NameTagTextCommand)parser.ParseLine("【爱丽丝妈妈】你好。")[1]).IsPlayer);
        Assert.False(((PortraitCommand)parser.ParseLine("[[Alice's]] Hi")[0]).IsPlayer);

        // Asterisks inside the tag drop the portrait command and keep only the name tag, with the
        // asterisks stripped.
        var silent = parser.ParseLine("[[*Bob*]] Hello");
        Assert.Equal(new[] { typeof(NameTagTextCommand), typeof(ContentTextCommand) }, silent.Select(x => x.GetType()));
        Assert.Equal("Bob", ((NameTagTextCommand)silent[0]).NameTagText.Text);

        // A 《》 line gives a portrait command but no speaker, so the name tag after it is empty.
        var untagged = parser.ParseLine("《Phil Exit FadeOut》 Just text");
        Assert.True(((PortraitCommand)untagged[0]).IsDisappear);
        Assert.Equal(string.Empty, ((NameTagTextCommand)untagged[1]).NameTagText.Text);
    }

    [Fact]
    public void ParseLine_ChoicesInputsAndBadEnding()
    {
        var parser = new DialogParser();
        // The first choice line also opens the set with AddMultipleChoicesCommand. The <Park>
        // after the choice text gives no command, as the count of 2 shows.
        var first = parser.ParseLine("A+2: Of course <Park>");
        Assert.IsType<AddMultipleChoicesCommand>(first[0]);
        var choice = ((MultipleChoiceCommand)first[1]).MultipleChoice;
        Assert.Equal((2, "Of course"), (choice.Score, choice.Text));
        Assert.Equal(2, first.Length);
        // Letters count from zero, so C is choice 2, and -1 stays a negative score. This line also
        // closes the set with ReadyMultipleChoicesCommand.
        var last = parser.ParseLine("C-1: No");
        Assert.Equal((2, -1), (((MultipleChoiceCommand)last[0]).Choice, ((MultipleChoiceCommand)last[0]).MultipleChoice.Score));
        Assert.IsType<ReadyMultipleChoicesCommand>(last[1]);

        // Full-width and ASCII colons both end an input prompt, and text after the colon becomes
        // the default name.
        Assert.Equal("爱丽丝", ((InputNameCommand)parser.ParseLine("名字：爱丽丝")[0]).DefaultName);
        Assert.IsType<InputBirthdayCommand>(parser.ParseLine("生日：")[0]);
        Assert.IsType<InputBloodTypeCommand>(parser.ParseLine("BloodType:")[0]);
        // An End: line still gives its text as a line of dialog, with the bad ending command after
        // it.
        Assert.Equal(new[] { typeof(NameTagTextCommand), typeof(ContentTextCommand), typeof(BadEndingCommand) },
            parser.ParseLine("End: Goodbye").Select(x => x.GetType()));
        Assert.IsType<CommentCommand>(parser.ParseLine("Comment: a note")[0]);
    }

    [Fact]
    public void ParseLine_OutputsOnlyTheChosenPart()
    {
        var parser = new DialogParser { OutputPart = DialogParser.Part.Preview };
        // Lines outside the preview give nothing, but marker lines still give their own command,
        // as Footer: does. CurrentPart follows the last marker seen.
        var types = new[] { "Before", "Preview:", "Inside", "Preview End:", "After", "Footer:", "Late" }
            .Select(line => string.Join(",", parser.ParseLine(line).Select(x => x.GetType().Name))).ToArray();
        Assert.Equal(new[] { "", "PreviewCommand", "NameTagTextCommand,ContentTextCommand", "EndPreviewCommand", "", "FooterCommand", "" }, types);
        Assert.Equal(DialogParser.Part.Footer, parser.CurrentPart);
    }

    [Fact]
    public void TrimBranch_KeepsOnlyTheChosenArms()
    {
        // ChosenBranch 1 picks the [B] arm, since A is 0. A score of 5 skips +8 and keeps +4,
        // which leaves the bare [Score] arm out. Club=Drama keeps only the Drama arm, and after
        // each Join lines reach output again.
        var parser = new DialogParser { TrimBranch = true, GetCurrentScore = () => 5, GetVariableValue = name => name == "Club" ? "Drama" : null };
        parser.State.ChosenBranch = 1;
        var lines = new[] { "[A]", "in A", "[B]", "in B", "[Join]", "[Score+8]", "high", "[Score+4]", "mid", "[Score]", "low", "[Score Join]",
            "[Club=Art]", "art", "[Club=Drama]", "drama", "[Club Join]", "after" };
        var texts = lines.SelectMany(line => parser.ParseLine(line)).OfType<ContentTextCommand>().Select(x => x.ContentText.Text);
        Assert.Equal(new[] { "in B", "mid", "drama", "after" }, texts);
        // Passing [Score Join] resets the score choice to -1 and leaves every match test true,
        // which is why after gets through.
        Assert.Equal(-1, parser.State.ChosenBranchForScore);
        Assert.True(parser.State.IsMatchBranch() && parser.State.IsMatchBranchForScore() && parser.State.IsMatchBranchForVariable());
    }

    [Fact]
    public void CommandLog_ShowsTheChosenBranch_AndStopsAtABadEnding()
    {
        var log = new CommandLogHandler { NameTagColor = new Color32(255, 0, 0, 255), NameTagForPlayerColor = new Color32(0, 255, 0, 255) };
        // Answer 1 with score 5 makes the log keep in B and mid, even though the parser's own
        // score is 0 and TrimBranch is not set on it.
        log.ChooseAnswer(1, 5);
        RunAll(log, new DialogParser { GetCurrentScore = () => 0 }, "<Park>", "[[Felix]] Hi", "[[Alice]] Me", "[A]", "in A", "[B]", "in B", "[Join]",
            "[Score+8]", "high", "[Score+4]", "mid", "[Score]", "low", "[Score Join]", "End: bye", "later", "<Sky>");
        // The background is logged in full-width brackets. The player's tag takes the player
        // colour, with Color32 written as #RRGGBB and alpha left out. Nothing after End: bye is
        // logged.
        Assert.Equal("＜Park＞\n<color=#FF0000>【Felix】</color>Hi\n<color=#00FF00>【Alice】</color>Me\nin B\nmid\nbye", log.CurrentText);
    }

    [Fact]
    public void TextReplacement_FillsVariablesAndThePlayersName_InPlace()
    {
        var values = new Dictionary<string, string> { { "Club", "Drama Club" }, { "Name", "Mia" } };
        // A null from GetVariableValue leaves the placeholder as written, as {Missing} shows.
        var handler = new TextReplacementHandler { GetVariableValue = name => values.TryGetValue(name, out var v) ? v : null };
        var commands = new DialogParser().ParseLine("[[Alice]] Hi {Club}, Alice and {Missing}!")
            .Concat(new DialogParser().ParseLine("[[Felix]] Alice?")).ToArray();
        foreach (var command in commands)
        {
            var routine = command.Do(handler);
            while (routine.MoveNext())
            {
            }
        }
        // Commands 0 to 2 come from the first line and 3 to 5 from the second. The Alice tag and
        // each Alice in the text become the Name value, while Felix is left alone.
        Assert.Equal("Mia", ((NameTagTextCommand)commands[1]).NameTagText.Text);
        Assert.Equal("Hi Drama Club, Mia and {Missing}!", ((ContentTextCommand)commands[2]).ContentText.Text);
        Assert.Equal("Felix", ((NameTagTextCommand)commands[4]).NameTagText.Text);
        Assert.Equal("Mia?", ((ContentTextCommand)commands[5]).ContentText.Text);
    }

    [Fact]
    public void ChoiceButtons_ShowVisitedFramesAndScoreIcons()
    {
        var colors = new GameObject("Choices").AddComponent<ChooseButtonColorController>();
        colors.NormalFrame = new Sprite { name = "normal" };
        colors.VisitedFrame = new Sprite { name = "visited" };
        colors.Choice = Enumerable.Range(0, 3).Select(i => new GameObject("Choice" + i).AddComponent<UnityEngine.UI.Image>()).ToArray();
        colors.ScoreIcon = Enumerable.Range(0, 3).Select(i => new GameObject("Score" + i)).ToArray();
        // Choices holds one entry per button: the nonzero 1 and 2 mark buttons 0 and 2 visited,
        // and the 0 leaves button 1 normal. The score icons are expected on those same buttons,
        // whatever each answer's score is.
        var records = new ChoiceRecords { Choices = new[] { 1, 0, 2 } };
        var answers = new[] { new MultipleChoice { Score = 2 }, new MultipleChoice { Score = 5 }, new MultipleChoice { Score = 0 } };

        colors.SetChoiceButtonsView(records, answers);
        Assert.Equal(new[] { "visited", "normal", "visited" }, colors.Choice.Select(x => x.sprite.name));
        Assert.Equal(new[] { true, false, true }, colors.ScoreIcon.Select(x => x.activeSelf));

        // With no records every button goes back to the normal frame.
        colors.SetChoiceButtonsView(null);
        Assert.All(colors.Choice, x => Assert.Equal("normal", x.sprite.name));
    }
}
