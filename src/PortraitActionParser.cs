using System;

/// <summary>
/// Reads "Name word word ..." from inside a portrait action or name tag, for example
/// "Felix Move OutOfLeft Left Happy +Glasses Speak". With no action word the action is Appear;
/// of two positions the first is From and the second To.
/// </summary>
public class PortraitActionParser : LineParser {
    protected override void ParseLine() {
        string[] words = UnparsedLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        UnparsedLine = string.Empty;

        PortraitCommand command = new PortraitCommand {
            Name = words.Length > 0 ? words[0] : string.Empty,
            Action = PortraitAction.Appear,
        };

        for (int i = 1; i < words.Length; i++) {
            string word = words[i];
            if (word == "Enter") {
                command.IsAppear = true;
            } else if (word == "Exit") {
                command.IsDisappear = true;
            } else if (word == "Speak") {
                command.Speak = true;
            } else if (word == "Fast") {
                command.Fast = true;
            } else if (word.StartsWith("+")) {
                command.EquipList.Add(word.Substring(1));
            } else if (word.StartsWith("-")) {
                command.UnequipList.Add(word.Substring(1));
            } else if (word != "Unknown" && Array.IndexOf(Enum.GetNames(typeof(PortraitAction)), word) != -1) {
                command.Action = (PortraitAction)Enum.Parse(typeof(PortraitAction), word);
            } else if (word != "Unknown" && Array.IndexOf(Enum.GetNames(typeof(PortraitPosition)), word) != -1) {
                if (command.To != PortraitPosition.Unknown) {
                    command.From = command.To;
                }
                command.To = (PortraitPosition)Enum.Parse(typeof(PortraitPosition), word);
            } else if (word != "none" && Array.IndexOf(Enum.GetNames(typeof(portraitPose)), word) != -1) {
                command.Pose = word;
            } else if (Portrait.MoodNames.Contains(word)) {
                command.Mood = word;
            }
        }

        AddCommand(command);
    }
}
