/*
 * Collects the text a dialog script would show into CurrentText and the Lines list, instead of
 * displaying it. Output is recorded only while the current answer branch equals the one given to
 * ChooseAnswer and the current score branch is the first whose threshold the score reaches. Once a
 * bad ending is set, branch state freezes and nothing more is recorded. Backgrounds, colored name
 * tags and content text are appended line by line.
 */
using System.Collections.Generic;

[System.Serializable]
public class CommandLogHandler : DefaultDialogCommandHandler {
	public int LineCount;
	public int LineNumber;
	public List<string> Lines = new List<string>();
	public string CurrentText;

	bool BadEnding;
	
	bool IsBranching;
	/// <summary>
	/// -1 means no branch; ChooseAnswer sets ChosenBranch, which Branch is compared against.
	/// </summary>
	int Branch = -1;
	int ChosenBranch = -1;
	bool IsBranchingForScore;
	int BranchForScore = -1;
	int BranchScore;
	int ChosenBranchForScore = -1;
	int CurrentScore;
	
	public UnityEngine.Color32 NameTagColor = new UnityEngine.Color32(255, 255, 255, 255);
	public UnityEngine.Color32 NameTagForPlayerColor = new UnityEngine.Color32(255, 255, 255, 255);
	
	bool IsBadEnding() {
		return BadEnding;
	}
	
	public override void SetBadEnding() {
		if(IsMatchBranch()) {
			if(!IsBadEnding()) {
				BadEnding = true;
			}
		}
	}
	
	bool IsMatchBranch() {
		// A branch filter that is not active always matches.
		return (!IsBranching || Branch == ChosenBranch)
			&& (!IsBranchingForScore || BranchForScore == ChosenBranchForScore);
	}
	
	public void ChooseAnswer(int choice, int currentScore) {
		ChosenBranch = choice;
		CurrentScore = currentScore;
	}
	
	public override void SetBranch(int branch) {
		if(!IsBadEnding()) {
			IsBranching = true;
			Branch = branch;
		}
	}
	
	public override void JoinBranch() {
		if(!IsBadEnding()) {
			IsBranching = false;
			Branch = -1;
			ChosenBranch = -1;
		}
	}
	
	public override void SetBranchForScore(int score) {
		if(!IsBadEnding()) {
			IsBranchingForScore = true;
			// Score branches are numbered from 0 within a block, and the first one whose threshold
			// the score reaches is chosen. Example: with CurrentScore 5 and thresholds 8, 4, 2,
			// branch 1 is chosen because 5 >= 4, and branch 2 is ignored.
			BranchForScore++;
			BranchScore = score;
			if(ChosenBranchForScore == -1 && CurrentScore >= BranchScore) {
				ChosenBranchForScore = BranchForScore;
			}
		}
	}
	
	public override void JoinBranchForScore() {
		if(!IsBadEnding()) {
			IsBranchingForScore = false;
			BranchForScore = -1;
			ChosenBranchForScore = -1;
		}
	}
	
	public override System.Collections.IEnumerator SetBackground(string backgroundName) {
		if(IsMatchBranch()) {
			if(!IsBadEnding()) {
				if(!string.IsNullOrEmpty(backgroundName)) {
					AddLineIfNeeded();
					// A background is written as its name in full-width angle brackets, and
					// LineNumber advances so the next output starts a new line.
					var output = string.Format("＜{0}＞", backgroundName);
					CurrentText += output;
					Lines[LineNumber] += output;
					LineNumber++;
				}
			}
		}
		yield break;
	}

	public override System.Collections.IEnumerator SetNameTagText(TextHolder textHolder, bool isPlayer) {
		if(IsMatchBranch()) {
			if(!IsBadEnding()) {
				var nameTagText = textHolder.Text;
				if(!string.IsNullOrEmpty(nameTagText)) {
					AddLineIfNeeded();
					string color;
					if(isPlayer) {
						// Only red, green and blue go into the hex color; alpha is dropped.
						color = string.Format("#{0:X2}{1:X2}{2:X2}", NameTagForPlayerColor.r, NameTagForPlayerColor.g, NameTagForPlayerColor.b);
					} else {
						color = string.Format("#{0:X2}{1:X2}{2:X2}", NameTagColor.r, NameTagColor.g, NameTagColor.b);
					}
					// LineNumber does not advance here, so the content text that follows joins the
					// name tag's line, e.g. <color=#FFFFFF>【name】</color>text.
					var output = string.Format("<color={1}>【{0}】</color>", nameTagText, color);
					CurrentText += output;
					Lines[LineNumber] += output;
				}
			}
		}
		yield break;
	}

	public override System.Collections.IEnumerator SetContentText(TextHolder textHolder, List<VariableReplacement> replacements) {
		if(IsMatchBranch()) {
			if(!IsBadEnding()) {
				var contentText = textHolder.Text;
				if(!string.IsNullOrEmpty(contentText)) {
					AddLineIfNeeded();
					var output = contentText;
					CurrentText += output;
					Lines[LineNumber] += output;
					LineNumber++;
				}
			}
		}
		yield break;
	}
	
	void AddLineIfNeeded() {
		// Opens a new line only once LineNumber reaches the line count, and puts the newline
		// before every line but the first, so CurrentText never starts with a break.
		if(LineNumber >= LineCount) {
			Lines.Add(string.Empty);
			if(LineCount > 0) {
				CurrentText += "\n";
			}
			LineCount++;
		}
	}
}
