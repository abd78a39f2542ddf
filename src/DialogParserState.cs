/// <summary>
/// Branch bookkeeping of DialogParser. Arm counters and chosen arms are -1 while none is open or
/// chosen.
/// </summary>
public class DialogParserState {
    public bool IsBranching;
    public int Branch = -1;
    public int ChosenBranch = -1;

    public bool IsBranchingForScore;
    public int BranchForScore = -1;
    public int CurrentScore;
    public int BranchScore;
    public int ChosenBranchForScore = -1;

    public bool IsBranchingForVariable;
    public int BranchForVariable = -1;
    public string CurrentValue;
    public string BranchValue;
    public int ChosenBranchForVariable = -1;

    public bool IsMatchBranch() {
        return !IsBranching || Branch == ChosenBranch;
    }

    public bool IsMatchBranchForScore() {
        return !IsBranchingForScore || BranchForScore == ChosenBranchForScore;
    }

    public bool IsMatchBranchForVariable() {
        return !IsBranchingForVariable || BranchForVariable == ChosenBranchForVariable;
    }
}
