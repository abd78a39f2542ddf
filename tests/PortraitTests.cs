/*
 * Stages portraits, moods, HSV shifts and lenses in scenes started by the host. After each step it
 * checks positions, scales, active children, animator flags and material values. Each action is
 * started as a coroutine and the engine is run until idle before asserting. The checks therefore
 * see where a whole action ends, except where a test runs single frames on purpose.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PortraitTests : GameTest
{
    static void Do(PortraitLayerController layer, string action)
    {
        // Only the first parsed command is used, and the cast requires it to be a PortraitCommand.
        layer.StartCoroutine(layer.Do((PortraitCommand)new PortraitActionParser().ParseLine(action)[0]));
        Engine.RunUntilIdle();
    }

    [Fact]
    public void LayerController_StagesAPortrait_ThroughEveryAction()
    {
        Host.Start("ChapterEndScene");
        var layer = Find<PortraitLayerController>("Portraits");
        Do(layer, "Felix Right Happy");
        var felix = Find<PortraitController>("Felix-OnDemand");
        // Right is expected at x = 4, compared to 3 decimal places.
        Assert.Equal(4, felix.transform.position.x, 3);
        Assert.True(Active("Mood_Happy"));

        // Pose02 picks index 1 of characterPoses, and Sad is expected at index 2 of that pose's
        // moods.
        Do(layer, "Felix Pose02 Sad +Glasses");
        Assert.True(felix.characterPoses[1].characterPose.activeSelf && !felix.characterPoses[0].characterPose.activeSelf);
        Assert.True(felix.characterPoses[1].MoodsMaster.AvailableMoods[2].Mood.activeSelf);
        Assert.True(felix.inAnimator.GetBool("isGlasses"));

        // LeftNear is expected at x = -3 with the Dummy's parent scaled to 2.
        Do(layer, "Felix Move LeftNear Fast");
        Assert.Equal(-3, felix.transform.position.x, 3);
        Assert.Equal(2, felix.Dummy.transform.parent.localScale.x, 3);
        Assert.Equal(PortraitPosition.LeftNear, layer.Portraits[0].Position);

        // Time.time is read around each step: Jump with Speak takes at least a second and ends
        // with speaking off. Speak alone takes 1 to 1.5 seconds and leaves Felix at (-3, 0).
        float before = Time.time;
        Do(layer, "Felix Jump Speak");
        Assert.False(felix.isSpeaking);
        Assert.True(Time.time - before >= 1f);
        before = Time.time;
        Do(layer, "Felix Speak");
        Assert.InRange(Time.time - before, 1f, 1.5f);
        Assert.Equal(-3, felix.transform.position.x, 3);
        Assert.Equal(0, felix.transform.position.y, 3);

        Do(layer, "Felix Shake");
        Assert.Equal(-3, felix.transform.position.x, 3);

        // Exit removes the Portraits entry and deactivates the object rather than destroying it,
        // so felix can still be checked and re-entered.
        Do(layer, "Felix Exit FadeOut");
        Assert.Empty(layer.Portraits);
        Assert.False(felix.gameObject.activeSelf);

        Do(layer, "Phil Enter Move OutOfLeft Center");
        Assert.Equal(0, Find<PortraitController>("Phil-OnDemand").transform.position.x, 3);
        Assert.Equal(PortraitPosition.Center, layer.Portraits.Single().Position);

        // With the Dummy cleared, the Right entry's 1.3 scale is expected on Felix's own
        // transform.
        felix.Dummy = null;
        Do(layer, "Felix Enter Move OutOfLeft Right");
        Assert.Equal((4f, 1.3f), (felix.transform.position.x, felix.transform.localScale.x));

        // Acting on a portrait that never entered is expected to log the exception text rather
        // than throw into the test.
        Do(layer, "Ethan Jump");
        Assert.Contains(Log, x => x == "InvalidOperationException: Jump error: Portrait Ethan not entered yet");
    }

    [Fact]
    public void DebugPanel_DrivesThePickedPortrait()
    {
        // Drives the debug panel through the host: select picks a dropdown index, click presses a
        // button and toggle sets a Toggle.
        Host.Start("PortraitScene");
        Run("select PortraitDropdown 2", "click AddToFadeIn", "click FadeIn");
        var ethan = Find<PortraitController>("Ethan-OnDemand");
        Assert.Equal(1, ethan.Dummy.GetComponent<MeshRenderer>().sharedMaterial.color.a, 3);
        Run("select PoseDropdown 1", "select MoodsDropdown 5", "toggle Blush on", "toggle Scars on", "toggle Bandage on", "toggle Glasses on");
        Assert.Equal(1, ethan.currentPoseIndex);
        Assert.True(Active("Mood_Wink"));
        // The Bandage toggle sets the animator's isBandaid bool, and the Wink mood adds the wink!
        // entry.
        Assert.Equal("isBlush=True isScars=True isBandaid=True isGlasses=True wink!", ethan.inAnimator.ToString());
        Run("select MoveDropdown 5", "click MoveTo", "click Jump", "click Shake", "click Speak");
        Assert.Equal(4, ethan.transform.position.x, 3);
        Assert.False(ethan.isSpeaking);
        Run("click FadeOut", "click Remove");
        Assert.False(ethan.gameObject.activeSelf);
        Run("click AddToMove");
        Assert.True(ethan.gameObject.activeSelf);
        // Adding the portrait again brings back the same object with the pose picked before.
        Assert.Equal(1, ethan.currentPoseIndex);
    }

    [Fact]
    public void Moods_AndHsv_ArePushedEachFrame()
    {
        Host.Start("PortraitScene");
        Run("click AddToMove");
        var moods = Find<Moods>("Moods");
        moods.SetActiveMood(3);
        Assert.Equal(new[] { "Mood_Angry" }, moods.AvailableMoods.Where(x => x.Mood.activeSelf).Select(x => x.Mood.name));
        moods.currentOpenMouthState = true;
        moods.currentOpenEyeState = false;
        moods.currentWinkSpriteState = true;
        var hsv = Find<HSVMaterialBlockManipulator>("Body");
        hsv.hShift = 90;
        hsv.sShift = -50;
        hsv.vShift = 25;
        // The mouth, eye and wink fields and the HSV shifts are applied only on a frame, so one
        // frame is run before checking.
        Engine.RunFrame();
        var angry = moods.AvailableMoods[3];
        Assert.True(angry.OpenMouthSprite.enabled && !angry.CloseMouthSprite.enabled && !angry.OpenEyeSprite.enabled && moods.WinkSprite.enabled);
        var block = new MaterialPropertyBlock();
        hsv.GetComponent<SpriteRenderer>().GetPropertyBlock(block);
        // Hue 90 becomes 0.5, while saturation -50 and value 25 become -0.5 and 0.25. Hue is
        // therefore expected divided by 180 and the other two by 100.
        Assert.Equal((0.5f, -0.5f, 0.25f), (block.GetFloat("_HueShift"), block.GetFloat("_SaturationShift"), block.GetFloat("_VShift")));
    }

    [Fact]
    public void Lens_LoadsUnderParent_AndAnEmptyOrUnknownLensTearsItDown()
    {
        Host.Start("ChapterEndScene");
        var lens = Find<LensController>("Lens");
        var group = lens.GetComponent<CanvasGroup>();
        lens.PlayLensShorthanded("Rain");
        Engine.RunUntilIdle();
        Assert.True(lens.IsLoaded);
        Assert.Same(lens.Parent.transform, Find<Transform>("Cool Graphics").parent);
        Assert.Equal(1, group.alpha, 3);

        lens.PlayLensShorthanded("Snow");
        Engine.RunUntilIdle();
        // A second known lens adds to Parent rather than replacing the first, which gives two
        // children.
        Assert.Equal(2, lens.Parent.transform.childCount);

        // An unknown name unloads every lens and hides the group. An empty name, below, also
        // clears latestLoadedLens.
        lens.PlayLensShorthanded("Fog");
        Engine.RunUntilIdle();
        Assert.False(lens.IsLoaded);
        Assert.Equal(0, lens.Parent.transform.childCount);
        Assert.Equal(0, group.alpha, 3);

        lens.PlayLensShorthanded("Rain");
        Engine.RunUntilIdle();
        lens.PlayLensShorthanded(string.Empty);
        Engine.RunUntilIdle();
        Assert.Null(lens.latestLoadedLens);
        Assert.Equal(0, lens.Parent.transform.childCount);

        var start = lens.Parent.transform.localPosition;
        lens.StartCoroutine(lens.ShakeBackground());
        // The shake moves Parent on its first frame and puts it back at its starting y when it
        // ends.
        Engine.RunFrame();
        Assert.NotEqual(start.y, lens.Parent.transform.localPosition.y);
        Engine.RunUntilIdle();
        Assert.Equal(start.y, lens.Parent.transform.localPosition.y, 3);

        var other = new GameObject("Other").AddComponent<LensController>();
        other.Parent = new GameObject("Overlay", typeof(CanvasGroup));
        // Parent is set before the new controller's first frame runs, and its lens then loads
        // under that Parent.
        Engine.RunFrame();
        other.PlayLensShorthanded("Rain");
        Engine.RunUntilIdle();
        Assert.Same(other.Parent.transform, Find<Transform>("Cool Graphics").parent);
    }
}
