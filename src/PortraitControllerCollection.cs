/*
 * Loads portrait prefabs by name from Resources when first needed, stores each instance at its
 * PortraitIndex slot, and runs staged DOTween coroutines on them: add, remove, fade, move, jump,
 * shake, speak and appearance changes. Nearly every operation first calls SelectActivePortrait,
 * which sets selectedIndex and activePortrait for all later steps and refreshes the debug
 * dropdowns. Screen positions come from a map of PortraitPosition values to RectTransforms, and
 * near positions use a larger scale. The parameterless methods act as debug buttons that run these
 * coroutines on selectedIndex with fastAnim. The query methods read pose and mood state back from
 * loaded portraits.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

[System.Serializable]
public class PositionRectTransform
{ 
    public PortraitPosition enumPosition;
    public RectTransform inTransform;
}

/// <summary>
/// we will have a singleton that controls all the UI Element, Only ONE PORTRAIT can be assign at every typewriter commands. unless in sent from here.
/// </summary>
public class PortraitControllerCollection : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one to wake wins.
    /// </summary>
    public static PortraitControllerCollection Instance;

    /// <summary>
    /// Prefab names looked up under the Resources folder "Portrait/Prefabs/_portrait/". The array
    /// length also sizes spawnedPortraits.
    /// </summary>
    public string[] PortraitPrefabs;
    /// <summary>
    /// Indexed by portrait slot. An entry stays null until its portrait has been loaded.
    /// </summary>
    public List<PortraitController> spawnedPortraits;
    public PortraitController activePortrait;

    // we keep track what current portrait to animate for
    public int selectedIndex;
    /// <summary>
    /// When several entries share a position, ToPosition uses the last one. A position with no
    /// entry resolves to the zero vector.
    /// </summary>
    public PositionRectTransform[] positionMaps;

    public bool fastAnim;
    public PortraitPosition appearPosition;
    public PortraitPosition currentPosition;

    public Camera gamePlayCamera;


    //current Animation states
    private bool isBlush, isScars, isBandaid, isGlasses;

    //DropDowns
    public Dropdown MoodsDropdown;
    public Dropdown poseDropdown;
    public Dropdown portraitDropdown;
    public Dropdown moveDropdown;

    /// <summary>
    /// Target scales used by Move: NearSize for the three near positions and NormalSize for every
    /// other position.
    /// </summary>
    public float NormalSize = 1.3f;
    public float NearSize = 2f;

    void Awake () { 
		Instance = this;
	}

	void Start()
    {
        DOTween.Init();
        spawnedPortraits = new List<PortraitController>();
        // The list is sized by PortraitPrefabs.Length. AddPortraitOnDemand writes into it by
        // index, so it needs a slot for every PortraitIndex in use.
        spawnedPortraits = myUtilities.RepeatedDefault<PortraitController>(PortraitPrefabs.Length);
        if (poseDropdown)
        {
            poseDropdown.onValueChanged.AddListener(changePoseDropdown);
        }
        if (moveDropdown)
        {
            moveDropdown.onValueChanged.AddListener(changeAppearPosition);
        }
    }

    #region Coroutine - Function

    /// <summary>
    /// The same portrait number indexes both PortraitPrefabs and spawnedPortraits, so a prefab's
    /// array position must equal its PortraitIndex. Steps: load or reactivate, select, snap
    /// off-screen right, apply appearance with forcing, activate, set alpha instantly, then snap to
    /// the target.
    /// </summary>
    public IEnumerator Add(int portrait, PortraitPosition to, float alpha, int pose, int mood, bool blush, bool scars, bool bandaid, bool glasses)
    {
        yield return new WaitForSeconds(0.1f);
        yield return StartCoroutine(AddPortraitOnDemand(PortraitPrefabs[portrait]));

        SelectActivePortrait(portrait);
        appearPosition = to;

        // The literal 0 converts to float and not to bool, so this calls the private tweening
        // overload with zero duration.
        yield return StartCoroutine(Move(portrait, PortraitPosition.OutOfRight, 0));
        // Forced, because a newly added pose may still be flagged hidden, which would otherwise
        // only preset the mood.
        yield return StartCoroutine(ChangeAppearance(portrait, pose, mood, blush, scars, bandaid, glasses, true));
        activatePortrait();
        // An alpha of 0, as AddToFadeIn passes, leaves the portrait placed but transparent, ready
        // for a later FadeIn.
        yield return StartCoroutine(Fade(portrait, alpha, 0));
        yield return StartCoroutine(Move(portrait, to, 0));
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// The portrait is deactivated but kept in spawnedPortraits, so the next Add reactivates it
    /// instead of loading it again.
    /// </summary>
    public IEnumerator Remove(int portrait)
    {
        yield return StartCoroutine(Move(portrait, PortraitPosition.OutOfRight, 0));
        SelectActivePortrait(portrait);
        deactivePortrait();
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator ChangeAppearance(int portrait, int pose, int mood, bool blush, bool scars,
                                                bool bandaid, bool glasses, bool forcedCall = false)
    {
        // The animation toggles run after a 0.1 s wait, following the pose and mood change.
        SelectActivePortrait(portrait);
        ChangePose(pose);

        changeMood(mood, forcedCall);
        yield return new WaitForSeconds(0.1f);

        toogleBlush(blush);
        toogleScars(scars);
        toogleBandage(bandaid);
        toogleGlasses(glasses);
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator FadeIn(int portrait, bool fast)
    {
        SelectActivePortrait(portrait);
        // Takes 0.5 s when fast and 1 s otherwise. Visibility is set only after the fade
        // completes, while FadeOut clears it before fading.
        float timeRequired = fast ? 0.5f : 1f;
        yield return StartCoroutine(Fade(portrait, 1, timeRequired));

        if (activePortrait)
        {
            activePortrait.ChangeVisibility(true);
        }
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator FadeOut(int portrait, bool fast)
    {
        SelectActivePortrait(portrait);
        float timeRequired = fast ? 0.5f : 1f;

        if (activePortrait)
        {
            // Cleared first, so any mood change during the fade-out only presets the index.
            activePortrait.ChangeVisibility(false);
        }
        yield return StartCoroutine(Fade(portrait, 0, timeRequired));

        yield return new WaitForEndOfFrame();
    }


    public IEnumerator Jump(int portrait, bool fast)
    {
        SelectActivePortrait(portrait);
        float timeRequired = fast ? 0.3f : 0.6f;
        if (activePortrait)
        {
            // Jumps in place to its own position with power 0.5 and a single jump, taking 0.3 s
            // when fast or 0.6 s otherwise.
            yield return activePortrait.transform.DOJump(activePortrait.transform.position, 0.5f, 1, timeRequired, false).WaitForCompletion();
        }
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator Move(int portrait, PortraitPosition to, bool fast)
    {
        SelectActivePortrait(portrait);
        float timeRequired = fast ? 0.5f : 0.8f;
        // The bool overload picks 0.5 s or 0.8 s and delegates to the float overload.
        yield return StartCoroutine(Move(portrait, to, timeRequired));
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator Shake(int portrait, bool fast)
    {
        SelectActivePortrait(portrait);
        float timeRequired = fast ? 0.5f : 1f;
        if (activePortrait)
        {
            // The shake is mostly horizontal (0.3 on x, 0.01 on y), with vibrato 10 and randomness
            // 50.
            yield return activePortrait.gameObject.transform.DOShakePosition(timeRequired,
                new Vector3(0.3f, 0.01f, 0), 10, 50, false).WaitForCompletion();
        }
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator Speak(int portrait)
    {
        SelectActivePortrait(portrait);
        if (activePortrait)
        {
            activePortrait.speak();
            // Yields once per frame until the portrait clears isSpeaking. If speak() raised
            // nothing, the loop exits at once.
            while (activePortrait.isSpeaking) // wait for activePortrait to complete .speak() before returning
            {
                yield return true;
            }
        }
        yield return new WaitForEndOfFrame();
    }

    // Use by Add Portrait on demand for .speak from a msg.box, when the starting message speaks
    IEnumerator AddPortraitOnDemand(string portraitName)
    {
        // Instances are found by name, which is the prefab name plus "-OnDemand". A found
        // instance is reactivated instead of loaded again.
        int check = spawnedPortraits.FindIndex(x => x != null && x.name == portraitName + "-OnDemand");
        if (check < 0)
        {	
			// Loaded asynchronously by name, and the coroutine resumes once the request completes.
			ResourceRequest request = Resources.LoadAsync<GameObject>("Portrait/Prefabs/_portrait/" + portraitName);
			yield return request;
			GameObject loadedPortrait = request.asset as GameObject;
	        GameObject portrait = Instantiate(loadedPortrait);
            // Created inactive and renamed so later lookups by the "-OnDemand" suffix find it. Add
            // activates it after positioning.
            portrait.SetActive(false);
            PortraitController PC = portrait.GetComponent<PortraitController>();
            portrait.name = portraitName + "-OnDemand";
            portrait.transform.SetParent(transform, false);

            // adding into the list definition.
            if (PC != null)
            {
                // Stored at the controller's own PortraitIndex. An instance without a
                // PortraitController is parented but not recorded, so a later call with the same
                // name loads another copy.
                spawnedPortraits[PC.PortraitIndex] = PC;
            }           
        }
        else {
            spawnedPortraits[check].gameObject.SetActive(true);
        }
        yield return new WaitForEndOfFrame();
    }

    #endregion

    #region Coroutine - Helper

    private Vector3 ToPosition(PortraitPosition inEnum)
    {
        // Defaults to the zero vector when no map entry matches.
        Vector3 retPos = new Vector3();

        // we convert the enum to a rect
        RectTransform positionTransform = null;
        foreach (PositionRectTransform posMap in positionMaps)
        {
            if (posMap.enumPosition == inEnum)
            { 
                positionTransform = posMap.inTransform; 
            }
        }
        if (positionTransform != null)
        {
            // The rect's centre is in the transform's local space, so TransformPoint converts it
            // to world space. z is then fixed at 100.
            Vector3 localToWorldTransform = positionTransform.TransformPoint(positionTransform.rect.center);
            retPos = new Vector3(localToWorldTransform.x, localToWorldTransform.y, 100);
        }

        return retPos;
    }    

	/// <summary>
	/// we can even fade in pose
	/// </summary>
	/// <param name="portrait">Portrait index.</param>
	/// <param name="toAlpha">To alpha.</param>
	/// <param name="duration">Duration.</param>
	private IEnumerator Fade(int portrait, float toAlpha, float duration)
	{
        SelectActivePortrait(portrait);
        if (activePortrait)
		{
            PortraitController currentPortrait = activePortrait;
            // we tween all sprite renderer from the portrait
            SpriteRenderer[] childs = currentPortrait.GetComponentsInChildren<SpriteRenderer>(true);

            // Black Fade Dummy. important!!
            GameObject dummyFade = currentPortrait.Dummy;

            if (!dummyFade)
            {
                // Without a Dummy, every sprite tween is joined so they all run in parallel over
                // the same duration.
                Sequence fadeSequence = DOTween.Sequence();
                foreach (SpriteRenderer child in childs)
                { fadeSequence.Join(child.DOFade(toAlpha, duration)); }
                yield return fadeSequence.Play().WaitForCompletion();
            }
            else
            {
                // With a Dummy, the portrait's sprites are left alone and only the dummy material
                // is tweened. Fading to 1 starts from alpha 0, and fading to 0 starts from alpha
                // 1.
                bool isFadeIn = toAlpha > 0;
				dummyFade.GetComponent<MeshRenderer>().sharedMaterial.color = new Color(1f, 1f, 1f, isFadeIn ? 0 : 1);
                dummyFade.SetActive(true);

                yield return dummyFade.GetComponent<MeshRenderer>().sharedMaterial.DOFade(toAlpha, duration).WaitForCompletion();
            }
		}
        yield return new WaitForEndOfFrame();
    }

    private IEnumerator Move(int portrait, PortraitPosition to, float duration)
    {
        SelectActivePortrait(portrait);
        // we will re-use currentPortrait incase of no change during the process
        if (activePortrait)
		{
            PortraitController currentPortrait = activePortrait;

            // For example, moving to CenterNear scales to NearSize (2 by default), while Left or
            // OutOfRight scale to NormalSize (1.3).
            float scale = NormalSize;
            if (to == PortraitPosition.CenterNear ||
                to == PortraitPosition.LeftNear ||
                to == PortraitPosition.RightNear)
            {
                scale = NearSize;
            }
            Vector3 newPosition = ToPosition(to);
            // Recorded when the move starts, before the tween finishes.
            currentPosition = to;

            Sequence sequence = DOTween.Sequence();
            // Scale goes to the Dummy's parent, or to the portrait root when there is no Dummy, and
            // position to the portrait root.
            Transform scaled = currentPortrait.Dummy ? currentPortrait.Dummy.transform.parent : currentPortrait.transform;
            // Scale and position are joined so both finish together after the given duration. A
            // zero duration applies them immediately.
            sequence.Join(scaled.DOScale(scale, duration));
            sequence.Join(currentPortrait.transform.DOMove(newPosition, duration));
            yield return sequence.Play().WaitForCompletion();
		}
        yield return new WaitForEndOfFrame();
    }
    #endregion

    #region Functions

    public void SelectActivePortrait(int portrait)
    {
        // With an empty list, both selectedIndex and activePortrait keep their old values. An
        // out-of-range or unloaded slot sets activePortrait to null, which turns most later
        // operations into no-ops.
        if (spawnedPortraits.Count <= 0)
        { 
            return;
        }
        selectedIndex = portrait;
        if (portrait < spawnedPortraits.Count && spawnedPortraits[selectedIndex] != null)
        {
            activePortrait = spawnedPortraits[selectedIndex];
        }
        else {
            activePortrait = null;
        }
        // The dropdowns are rebuilt on every selection so they match the selected portrait.
        refreshMoodDropdown();
        refreshPoseDropdown();
       
    }

	public void activatePortrait()
	{
		if(activePortrait != null)
		{ 
			activePortrait.gameObject.SetActive(true); 
		}
	}

	public void deactivePortrait()
	{
		if(activePortrait != null)
		{ 
			activePortrait.gameObject.SetActive(false); 
		}
		// we dont deactive null portrait
	}

	// used by Visual Novel Typewriter and Load for sequence jump back
    #region Set Portrait Attribute
    public void ChangePose(int index)
	{
        if (activePortrait)
        {
            // Converts the zero-based index to the enum's numbering; for example, 0 becomes
            // Pose01.
            activePortrait.ActiveCharacterPose = (portraitPose)index + 1; // we start at 1 = Pose01
        }
    }
	public void changeMood(int index, bool forcedCall = false)
	{
        if (activePortrait)
        {
            // When not forced and the current pose is flagged hidden, the portrait only presets
            // the index.
            activePortrait.setActiveMood(index, forcedCall);
        }
        refreshMoodDropdown();
	}

    public void speak()
    {
        // Runs on the last selected portrait.
        StartCoroutine(Speak(selectedIndex));
    }

	// Blush  Face Animation
	public void toogleBlush(bool isOn)
	{
        if (activePortrait)
        {
            activePortrait.toogleBlush(isOn);
        }
    }

	// Forehead Scars Animation
	public void toogleScars(bool isOn)
	{
        if (activePortrait)
        {
            activePortrait.toogleScars(isOn);
        }
    }

	// Bandage Animation
	public void toogleBandage(bool isOn)
	{
        if (activePortrait)
        {
            activePortrait.toogleBandaid(isOn);
        }
    }

	// Glasses Animation
	public void toogleGlasses(bool isOn)
	{
        if (activePortrait)
        {
            activePortrait.toogleGlasses(isOn);
        }
    }

    #endregion


    // ------------------- Various Portrait Anim Debug Button -------------- ////
    public void FadeIn()
    {
        // The debug buttons act on selectedIndex and use fastAnim to pick the short timings.
        StartCoroutine(FadeIn(selectedIndex, fastAnim));
    }

    public void FadeOut()
    {
        StartCoroutine(FadeOut(selectedIndex, fastAnim));
    }

    public void Jump()
    {
        StartCoroutine(Jump(selectedIndex, fastAnim));
    }

    public void Shake()
    {
        StartCoroutine(Shake(selectedIndex, fastAnim));
    }
    public void MoveTo()
    {
        StartCoroutine(Move(selectedIndex, appearPosition, fastAnim));
        // The move dropdown is rebuilt at once, while the move itself is still running.
        refreshMoveDropDown();
    }

    public void Remove()
    {
        StartCoroutine(Remove(selectedIndex));
    }

    public void AddToMove()
    {
        // Passes full alpha and the slot's current pose and mood, which read as 0 when it has not
        // been loaded yet. The four flags come from this component's own fields, not from the
        // portrait.
        StartCoroutine(Add(selectedIndex, appearPosition, 1, getPoseIndexOfPortrait(selectedIndex), 
            getMoodIndexOfPose(selectedIndex, getPoseIndexOfPortrait(selectedIndex)), 
            isBlush, isScars, isBandaid, isGlasses));
    }

    public void AddToFadeIn()
    {
        // Same as AddToMove but with alpha 0, leaving the portrait invisible until faded in.
        StartCoroutine(Add(selectedIndex, appearPosition, 0, getPoseIndexOfPortrait(selectedIndex), 
            getMoodIndexOfPose(selectedIndex, getPoseIndexOfPortrait(selectedIndex)), 
            isBlush, isScars, isBandaid, isGlasses));
    }

    public void onScaleChange(float endValue)
    {
        if (activePortrait != null && activePortrait.isActiveAndEnabled)
        {
            // Tweens the portrait root's scale over 0.1 s, but only when the portrait is active
            // and enabled.
            activePortrait.transform.DOScale(endValue, 0.1f);
        }
    }

    #endregion

    #region Drop Downs

    private void refreshMoodDropdown()
    {
        if (MoodsDropdown)
        {   
            MoodsDropdown.options.Clear();
            if (activePortrait == null)
            {
                MoodsDropdown.captionText.text = "None";
                return;
            }

            // Options are rebuilt from the mood object names of the portrait's current pose.
            foreach (MoodsMaster moods in activePortrait.characterPoses[activePortrait.currentPoseIndex].MoodsMaster.AvailableMoods)
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData(moods.Mood.name);
                MoodsDropdown.options.Add(optionData);
            }
            // The selected option follows the mood index stored in that pose's Moods, not the last
            // value picked in the dropdown.
            MoodsDropdown.value = getMoodIndexOfPose(selectedIndex, getPoseIndexOfPortrait(selectedIndex));
            MoodsDropdown.captionText.text = MoodsDropdown.options[MoodsDropdown.value].text;
        }
    }

    private void refreshPortraitDropDown()
    {
        if (portraitDropdown)
        {
            portraitDropdown.options.Clear();
            // With no prefab names, the dropdown is left empty.
            if (PortraitPrefabs.Length <= 0)
            {
                return;
            }
            foreach (string portrait in PortraitPrefabs)
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData(portrait);
                portraitDropdown.options.Add(optionData);
            }

            portraitDropdown.value = selectedIndex;
            portraitDropdown.captionText.text = portraitDropdown.options[portraitDropdown.value].text;
        }
    }

    public void refreshPoseDropdown(int value = 0)
    {
        if (poseDropdown)
        {
            poseDropdown.options.Clear();
            if (activePortrait == null)
            {
                poseDropdown.captionText.text = "None";
                return;
            }

            foreach (PoseProperties pose in activePortrait.characterPoses)
            {
                // One option per pose object name, in characterPoses order, so an option index
                // equals a pose index.
                Dropdown.OptionData optionData = new Dropdown.OptionData(pose.characterPose.name);
                poseDropdown.options.Add(optionData);
            }
            poseDropdown.value = getPoseIndexOfPortrait(selectedIndex);
            poseDropdown.captionText.text = poseDropdown.options[poseDropdown.value].text;
        }
    }

    private void refreshMoveDropDown()
    {
        if (moveDropdown)
        {
            moveDropdown.options.Clear();
            // One option per PortraitPosition value. The selected option is the integer of
            // appearPosition.
            foreach (PortraitPosition position in System.Enum.GetValues(typeof(PortraitPosition)))
            {
                Dropdown.OptionData optionData = new Dropdown.OptionData(position.ToString());
                moveDropdown.options.Add(optionData);
            }

            moveDropdown.value = (int)appearPosition;
            moveDropdown.captionText.text = moveDropdown.options[moveDropdown.value].text;
        }
    }

    #region Dropdown Function
    public void changeMoodDebug()
    {
		// Not forced, so a pose flagged hidden only presets the mood.
		changeMood(MoodsDropdown.value, false);
    }

    public void changePortraitDebug()
    {
        SelectActivePortrait(portraitDropdown.value);
    }

    private void changePoseDropdown(int value)
    {
        poseDropdown.value = value;
        // The pose is applied first, then the mood currently shown in the mood dropdown is
        // reapplied with forcing, so it shows even on a hidden pose.
        ChangePose(poseDropdown.value);
        changeMood(MoodsDropdown.value, true);
    }

    private void changeAppearPosition(int value)
    {
        // The dropdown index is cast directly to a position, which MoveTo and the Add buttons then
        // use.
        appearPosition = (PortraitPosition)value;
    }
    #endregion


    #region Load from Save
    // from the loaded current save state, we get Pose && mood for each portrait. Read it from the vn.Variable
    public int getPoseIndexOfPortrait(int PortraitIndex)
    {
        // Returns 0 for an empty list, an out-of-range slot or an unloaded portrait, which cannot
        // be told apart from a real first pose.
        if (spawnedPortraits.Count <= 0)
        { 
            return 0;
        }
        if (PortraitIndex < spawnedPortraits.Count && spawnedPortraits[PortraitIndex] != null)
        {
             return spawnedPortraits[PortraitIndex].currentPoseIndex;
        }
        return 0;
    }

    public int getMoodIndexOfPose(int PortraitIndex, int PoseIndex)
    {
        if (spawnedPortraits.Count <= 0)
        { 
            return 0;
        }
        // Returns the CurrentActiveMood of the given pose's Moods. The same fallback of 0 applies
        // as for the pose query.
        if (PortraitIndex < spawnedPortraits.Count && spawnedPortraits[PortraitIndex] != null && spawnedPortraits[PortraitIndex].characterPoses[PoseIndex] != null)
        {
            return spawnedPortraits[PortraitIndex].characterPoses[PoseIndex].MoodsMaster.CurrentActiveMood; 
        }
        return 0;
    }
    #endregion
	#endregion
}
