/*
 * Base class for parsers that turn one dialog line into commands. ParseLine(input) stores the
 * text, starts a new command list and calls the subclass hook, which adds commands with
 * AddCommand. The helpers cut the recognized parts out of UnparsedLine, so later checks see only
 * the remaining text. The markup helpers put the captured text in textBetweenMarkUp.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public abstract class LineParser
{
    public string UnparsedLine { get; protected set; }
    /// <summary>
    /// Replaced on each ParseLine(input) call, so AddCommand works only while a parse is running.
    /// </summary>
    private List<DialogCommand> commands;
    protected string textBetweenMarkUp;

    public DialogCommand[] ParseLine(string input)
    {
        UnparsedLine = input;
        commands = new List<DialogCommand>();
        ParseLine();
        return commands.ToArray();
    }

    protected abstract void ParseLine();

    protected void AddCommand(DialogCommand command)
    {
        commands.Add(command);
    }

    /// <summary>
    /// The out match is assigned even on failure, and is then unsuccessful.
    /// </summary>
    protected bool Match(Regex regex, out Match match)
    {
        return (match = regex.Match(UnparsedLine)).Success;
    }

    protected void RemoveParsed(Match match)
    {
        UnparsedLine = UnparsedLine.Remove(match.Index, match.Length).Trim();
    }

    /// <summary>
    /// Takes everything after the first token as the markup text and keeps only what comes before
    /// it. Example: "Hi #note" with "#" gives text "note" and line "Hi".
    /// </summary>
    protected bool HasMarkUp(string token)
    {
        int start;
        if ((start = UnparsedLine.IndexOf(token)) != -1)
        {
            var textStart = start + token.Length;
            textBetweenMarkUp = UnparsedLine.Substring(textStart).Trim();
            UnparsedLine = UnparsedLine.Substring(0, start).Trim();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both halves are trimmed and joined with no space: "a [b] c" with "[" and "]" gives text "b"
    /// and line "ac". With no end token after the start, nothing changes.
    /// </summary>
    protected bool HasMarkUp(string startToken, string endToken)
    {
        int start, end;
        if ((start = UnparsedLine.IndexOf(startToken)) != -1)
        {
            var textStart = start + startToken.Length;
            if ((end = UnparsedLine.IndexOf(endToken, textStart)) != -1)
            {
                textBetweenMarkUp = UnparsedLine.Substring(textStart, end - textStart).Trim();
                UnparsedLine = UnparsedLine.Substring(0, start).Trim()
                    + UnparsedLine.Substring(end + endToken.Length).Trim();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the first occurrence of the token, sets the markup text to empty and joins the
    /// trimmed halves.
    /// </summary>
    protected bool HasSelfClosingMarkUp(string token)
    {
        int start;
        if ((start = UnparsedLine.IndexOf(token)) != -1)
        {
            var textStart = start + token.Length;
            textBetweenMarkUp = string.Empty;
            UnparsedLine = UnparsedLine.Substring(0, start).Trim() 
                         + UnparsedLine.Substring(textStart).Trim();
            return true;
        }
        return false;
    }
}
