/*
 * Drives one character portrait built from several pose objects, each with its own Moods component
 * and Animator. Setting ActiveCharacterPose activates one pose and rebinds inAnimator to that
 * pose's Animator. It then replays the stored blush, scars, bandaid and glasses flags onto the new
 * animator and carries the visibility flag over to the new pose. Mood changes go to the current
 * pose's Moods; while that pose is flagged hidden they only preset the index unless forced.
 * isSpeaking is raised by speak() and cleared when the animator reports the end of the "speaking"
 * state.
 */
using UnityEngine;

[System.Serializable]
public class PoseProperties
{
    public GameObject characterPose;
    public Moods MoodsMaster;
    public bool isVisible;
}

[System.Serializable]
public class PortraitController : MonoBehaviour, IAnimatorStateAnimationEnd
{
    [Tooltip("According to the Dialog Player. Set by designers.")]
    public int PortraitIndex;
    [Tooltip("only for context menu reference, no effect on gameplay")]
    public int poseIndex;
    [Tooltip("only for context menu reference, no effect on gameplay")]
    public int moodsIndex;
    [Tooltip("only for context menu reference, no effect on gameplay")]
    public bool desiredState;
    [Tooltip("only for context menu reference, no effect on gameplay")]
    public bool changeMood;
    [Tooltip("only for context menu reference, no effect on gameplay")]
    public bool changePose;
    /// <summary>
    /// Zero-based index into characterPoses. The portraitPose value for a pose is one higher than
    /// this index.
    /// </summary>
    public int currentPoseIndex;
    public int currentMoodIndex;
    public Animator inAnimator;
    public GameObject Dummy;
    public PoseProperties[] characterPoses;
    public EventNotification<PortraitController, bool> onChangeVisibility;
    //current Animation states
    private bool isBlush, isScars, isBandaid, isGlasses;
    public bool isSpeaking;

    private portraitPose _styleEnum;

    public portraitPose ActiveCharacterPose
    {
        get
        {
            return _styleEnum;
        }
        set
        {
            // Any value whose integer is at least the count of portraitPose values falls back to
            // Pose01, which lets incrementPose wrap around.
            if ((int)value >= System.Enum.GetValues(typeof(portraitPose)).Length)
                _styleEnum = portraitPose.Pose01;
            else
                _styleEnum = value;
            onValueChange(_styleEnum);
        }
    }

    protected virtual void onValueChange(portraitPose styleValue)
    {
        // Visibility is stored per pose, so it is read before switching. ChangeVisibility then
        // writes it onto the new currentPoseIndex and notifies listeners.
        bool prevState = characterPoses[currentPoseIndex].isVisible;
        ChangeCharacterPose(styleValue);
        ChangeVisibility(prevState);
    }

    void Awake()
    {
        // Black Fade Purpose
        if (Dummy != null)
        {
            // sharedMaterial changes the material asset itself, so every renderer using it is
            // affected. The dummy starts white with zero alpha but active.
            Dummy.GetComponent<MeshRenderer>().sharedMaterial.color = new Color(1f, 1f, 1f, 0f);
            Dummy.SetActive(true);
        }
    }
    // Black Fade Purpose
    void OnDisable()
    {
        if (Dummy != null)
        {
            Dummy.GetComponent<MeshRenderer>().sharedMaterial.color = new Color(1f, 1f, 1f, 0f);
            Dummy.SetActive(false);
        }
    }
    // Assign inAnimator to the new character pose animator
    void switchAnimator(GameObject baseObject)
    {
        // If the pose has no Animator, inAnimator keeps pointing at the previous pose's animator.
        if (baseObject.GetComponent<Animator>())
        {
            inAnimator = baseObject.GetComponent<Animator>();
        }
        else { Debug.Log("No animator present in the Gameobject!!"); }
    }
    // Sanity check before accessing the Animator
    private bool IsAnimatorValid()
    {
        if (inAnimator == null) { return false; }
        return true;
    }
    // Use to Switch the pose, can be use by Character Stats{ means aware of isVisible flag} or Programmer
    public void ChangeCharacterPose(portraitPose style)
    {
        for (int i = 0; i < characterPoses.Length; i++)
        {
            // The style's integer minus one is the array index. A value that matches no element
            // deactivates every pose and leaves currentPoseIndex unchanged.
            if (i == ((int)style - 1)) // we start at 1 = Pose01
            {
                characterPoses[i].characterPose.SetActive(true);
                switchAnimator(characterPoses[i].characterPose);
                currentPoseIndex = i;

                // Runs after switchAnimator so the new pose's animator receives the remembered
                // flags.
                toogleBlush(isBlush);
                toogleScars(isScars);
                toogleBandaid(isBandaid);
                toogleGlasses(isGlasses);
            }
            else
            {
                characterPoses[i].characterPose.SetActive(false);
            }
        }
    }
    // Use to Switch the Facial, can be use by Character Stats{ means aware of isVisible flag} or Programmer
    public void setActiveMood(int moodIndex, bool forcedCall = false)
    {
        // For a hidden pose that is not forced, only the clamped index is stored in Moods. A later
        // visible or forced call applies it. currentMoodIndex is not updated on this path.
        if (!forcedCall && !characterPoses[currentPoseIndex].isVisible)
        { 
            characterPoses[currentPoseIndex].MoodsMaster.PreSetCurrentMoodIndex(moodIndex);
            return; 
        }			
        if(characterPoses[currentPoseIndex].MoodsMaster.AvailableMoods[moodIndex].Mood.name == "Mood_Wink" && inAnimator != null)
        {
            // A mood whose object is named "Mood_Wink" also fires the animator's "wink" trigger.
            inAnimator.SetTrigger("wink");
        }

        characterPoses[currentPoseIndex].MoodsMaster.SetActiveMood(moodIndex);
        // Read back from Moods, because SetActiveMood ignores out-of-range indices. The value
        // therefore reflects the mood actually recorded.
        currentMoodIndex = characterPoses[currentPoseIndex].MoodsMaster.CurrentActiveMood;
    }

    public GameObject getCurrentPose()
    {
        if (characterPoses[currentPoseIndex].characterPose != null)
        {
            return characterPoses[currentPoseIndex].characterPose;
        }
        return null;
    }
    // used to fadeIn / FadeOut that will affect the state of the current Pose
    public void ChangeVisibility(bool newState)
    {
        characterPoses[currentPoseIndex].isVisible = newState;
        if (onChangeVisibility != null)
            onChangeVisibility(this, newState);
    }

    // used for both Character Stats and Programmer
    public void incrementPose()
    {
        // Adding one goes through the property setter, which wraps the value and applies the pose.
        ActiveCharacterPose += 1;
    }

    // method for anim
    public void speak()
    {
        if (IsAnimatorValid())
        {
            inAnimator.SetTrigger("speak");
            // Stays true until OnStateAnimationEnd receives "speaking". Without an animator the
            // flag is never raised, so any wait on it ends at once.
            isSpeaking = true;
        }
    }
    // method for anim
    public void toogleBlush(bool isOn)
    {
        // The flag is stored even without an animator so the next pose switch can replay it. The
        // other three toggles follow the same pattern.
        isBlush = isOn;
        if (IsAnimatorValid())
            inAnimator.SetBool("isBlush", isBlush);
    }

    // method for anim
    public void toogleScars(bool isOn)
    {
        isScars = isOn;
        if (IsAnimatorValid())
            inAnimator.SetBool("isScars", isScars);
    }

    // method for anim
    public void toogleBandaid(bool isOn)
    {
        isBandaid = isOn;
        if (IsAnimatorValid())
            inAnimator.SetBool("isBandaid", isBandaid);
    }

    // method for anim
    public void toogleGlasses(bool isOn)
    {
        isGlasses = isOn;
        if (IsAnimatorValid())
            inAnimator.SetBool("isGlasses", isGlasses);
    }
    // called by the animator at end of speaking anim
    public void OnStateAnimationEnd(string BehaviorName)
    {
        // End notices for other states are ignored.
        if (isSpeaking && BehaviorName == "speaking")
        {
            isSpeaking = false;
        }
    }
    // used only by Editor for quick reference. Not in gameplay purpose.
    public void setGameObjectsState()
    {
        // With changePose, the pose at poseIndex gets desiredState and every other pose gets the
        // opposite. The stored animation flags are not replayed here. The mood step always uses
        // poseIndex, not currentPoseIndex.
        if (changePose)
        {
            for (int i = 0; i < characterPoses.Length; i++)
            {
                if (i == poseIndex)
                {// set pose				
                    characterPoses[i].characterPose.SetActive(desiredState);
                    switchAnimator(characterPoses[i].characterPose);
                    currentPoseIndex = i;
                }
                else
                    characterPoses[i].characterPose.SetActive(!desiredState);
            }
        }
        if (changeMood)
        {// set the Mood

            Moods MoodsMaster = characterPoses[poseIndex].MoodsMaster;
            MoodsMaster.SetActiveMood(moodsIndex);
        }
    }
}
