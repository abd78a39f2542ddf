/*
 * Keeps the list of portraits currently on stage and carries out PortraitCommands as Unity
 * coroutines. The public Do looks up the command's portrait by name and routes it to Appear,
 * Disappear or an in-place update. Each of those updates the Portrait record and, when a
 * PortraitControllerCollection is assigned, waits for the matching visual coroutine on it. Each
 * animated step also starts a separate timer coroutine that moves ActionProgress from 0 to 100.
 * Because steps are awaited one after another, appearance changes finish before movement, and
 * movement before speaking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PortraitLayerController : MonoBehaviour {
    public List<Portrait> Portraits;

    public PortraitControllerCollection PortraitControllerCollection;

    public PortraitCommand TestCommand;

    private void Start() {
        // Replaces any list assigned in the inspector, so the stage starts empty.
        Portraits = new List<Portrait>();
    }

    /// <summary>
    /// Lookup is by exact name. A missing portrait may only appear, through Action Appear or the
    /// IsAppear flag; any other command for it throws InvalidOperationException. An existing
    /// portrait either leaves, when IsDisappear is set, or is updated in place.
    /// </summary>
    public IEnumerator Do(PortraitCommand command) {
        Portrait portrait = GetPortraitByName(command.Name);

        if (portrait == null) {
            if (command.Action == PortraitAction.Appear || command.IsAppear) {
                yield return StartCoroutine(Appear(command));
            } else {
                string error = string.Format("{0} error: Portrait {1} not entered yet", command.Action, command.Name);
                throw new InvalidOperationException(error);
            }
        } else {
            if (command.IsDisappear) {
                yield return StartCoroutine(Disappear(portrait, command));
            } else {
                yield return StartCoroutine(Do(portrait, command));
            }
        }

        yield return new WaitForEndOfFrame();
    }

    private void LogException(Exception exception) {
        throw exception;
    }

    public void TestPortraitCommand() {
        // Runs the inspector-assigned TestCommand through the same path as script commands.
        StartCoroutine(Do(TestCommand));
    }

    private Portrait GetPortraitByName(string name) {
        for (int i = 0; i < Portraits.Count; i++) {
            if (Portraits[i].Name == name) {
                return Portraits[i];
            }
        }

        return null;
    }

    private IEnumerator Appear(PortraitCommand command) {
        // Appear and FadeIn start invisible (alpha 0) at To, or Center if To is Unknown, and fade
        // in. Move starts fully visible (alpha 1) at From and moves to To; its Position is set
        // only when Move finishes. Any other action adds nothing.
        if (command.Action == PortraitAction.Appear || command.Action == PortraitAction.FadeIn) {
            PortraitPosition to = command.To == PortraitPosition.Unknown ? PortraitPosition.Center : command.To;

            Portrait portrait = new Portrait {
                Name = command.Name,
                Pose = command.Pose,
                Mood = command.Mood,
                Equipped = new List<string>(command.EquipList),
                Position = to
            };
            // The portrait is listed before any visual work, so it already counts as on stage
            // while it fades in.
            Portraits.Add(portrait);
            yield return StartCoroutine(Add(portrait, to, 0));
            yield return StartCoroutine(FadeIn(portrait, command.Fast));
            if (command.Speak) {
                yield return StartCoroutine(Speak(portrait));
            }
        } else {
            if (command.Action == PortraitAction.Move) {
                PortraitPosition from = command.From == PortraitPosition.Unknown ? PortraitPosition.Center : command.From;
                PortraitPosition to = command.To == PortraitPosition.Unknown ? PortraitPosition.Center : command.To;

                Portrait portrait = new Portrait {
                    Name = command.Name,
                    Pose = command.Pose,
                    Mood = command.Mood,
                    Equipped = new List<string>(command.EquipList)
                };
                Portraits.Add(portrait);
                yield return StartCoroutine(Add(portrait, from, 1));
                yield return StartCoroutine(Move(portrait, to, command.Fast));
                if (command.Speak) {
                    yield return StartCoroutine(Speak(portrait));
                }
            }
        }

        yield return new WaitForEndOfFrame();
    }

    private IEnumerator Disappear(Portrait portrait, PortraitCommand command) {
        // FadeOut and Appear fade the portrait out, Move moves it to To first, and any other
        // action goes straight to removal. The list entry is dropped only after the controller's
        // Remove finishes.
        if (command.Action == PortraitAction.FadeOut || command.Action == PortraitAction.Appear) {
            yield return StartCoroutine(FadeOut(portrait, command.Fast));
        } else {
            if (command.Action == PortraitAction.Move) {
                PortraitPosition to = command.To == PortraitPosition.Unknown ? PortraitPosition.Center : command.To;
                yield return StartCoroutine(Move(portrait, to, command.Fast));
            }
        }

        yield return StartCoroutine(Remove(portrait));

        Portraits.Remove(portrait);
    }

    private IEnumerator Do(Portrait portrait, PortraitCommand command) {
        // Pose counts as changed only when it is given and differs; mood counts as changed
        // whenever it is given, even if equal to the current one.
        bool poseChanged = !(string.IsNullOrEmpty(command.Pose)) && command.Pose != portrait.Pose;
        bool moodChanged = !(string.IsNullOrEmpty(command.Mood));

        HashSet<string> newEquipped = new HashSet<string>(portrait.Equipped);
        // Unequip is applied before equip, so an item in both lists ends up equipped. Example:
        // {Glasses}, unequip Glasses, equip Blush gives {Blush}, which counts as a change.
        newEquipped.ExceptWith(command.UnequipList);
        newEquipped.UnionWith(command.EquipList);
        bool equippedChanged = !newEquipped.SetEquals(portrait.Equipped);

        if (poseChanged || moodChanged || equippedChanged) {
            yield return StartCoroutine(ChangeAppearance(portrait, poseChanged ? command.Pose : portrait.Pose,
                moodChanged ? command.Mood : portrait.Mood, equippedChanged ? new List<string>(newEquipped) : portrait.Equipped));
        }

        if (command.Action == PortraitAction.Jump) {
            yield return StartCoroutine(Jump(portrait, command.Fast));
        } else {
            if (command.Action == PortraitAction.Move) {
                PortraitPosition to = command.To == PortraitPosition.Unknown ? PortraitPosition.Center : command.To;
                yield return StartCoroutine(Move(portrait, to, command.Fast));
            } else {
                if (command.Action == PortraitAction.Shake) {
                    yield return StartCoroutine(Shake(portrait, command.Fast));
                }
            }
        }

        if (command.Speak) {
            yield return StartCoroutine(Speak(portrait));
        }
    }

    private IEnumerator Add(Portrait portrait, PortraitPosition to, float alpha) {
        // The Unity object check skips visuals when no collection is assigned or it has been
        // destroyed; the Portrait record is still tracked.
        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            int poseIndex = portrait.PoseIndex;
            int moodIndex = portrait.MoodIndex;
            // Only these four exact item names reach the renderer; other equipped strings are
            // stored but not shown.
            bool blush = portrait.Equipped.Contains("Blush");
            bool scars = portrait.Equipped.Contains("Scars");
            bool bandaid = portrait.Equipped.Contains("Bandaid");
            bool glasses = portrait.Equipped.Contains("Glasses");

            yield return StartCoroutine(PortraitControllerCollection.Add(portraitIndex, to, alpha,
                poseIndex,
                moodIndex, blush, scars, bandaid, glasses));
        }
    }

    private IEnumerator Remove(Portrait portrait) {
        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.Remove(portraitIndex));
        }
    }

    private IEnumerator ChangeAppearance(Portrait portrait, string pose, string mood, List<string> newEquipped) {
        // The change must be measured before Pose is overwritten below.
        bool poseChanging = portrait.Pose != pose;
        portrait.Pose = pose;
        portrait.Mood = mood;
        portrait.Equipped = newEquipped;
        bool blush = portrait.Equipped.Contains("Blush");
        bool scars = portrait.Equipped.Contains("Scars");
        bool bandaid = portrait.Equipped.Contains("Bandaid");
        bool glasses = portrait.Equipped.Contains("Glasses");

        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            int poseIndex = portrait.PoseIndex;
            int moodIndex = portrait.MoodIndex;

            // A pose change is wrapped in a fast fade out and fade in, while a mood or accessory
            // change alone is applied without fading.
            if (poseChanging) {
                yield return StartCoroutine(PortraitControllerCollection.FadeOut(portraitIndex, true));
            }

            yield return StartCoroutine(PortraitControllerCollection.ChangeAppearance(portraitIndex, poseIndex, moodIndex,
                blush, scars, bandaid, glasses, true));

            if (poseChanging) {
                yield return StartCoroutine(PortraitControllerCollection.FadeIn(portraitIndex, true));
            }
        }
    }

    private IEnumerator FadeIn(Portrait portrait, bool fast) {
        portrait.Action = PortraitAction.FadeIn;
        portrait.ActionProgress = 0;
        // Started, not awaited, so ActionProgress runs on its own clock beside the controller's
        // animation.
        StartCoroutine(FakeProgress(portrait, fast));

        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.FadeIn(portraitIndex, fast));
        }
    }

    private IEnumerator FakeProgress(Portrait portrait, bool fast) {
        // Ten steps of 10 reach 100 after about 1 second when fast (0.1 s each) or 2 seconds
        // otherwise (0.2 s each).
        for (int i = 10; i <= 100; i += 10) {
            yield return new WaitForSeconds(fast ? 0.1f : 0.2f);
            portrait.ActionProgress = i;
        }
    }

    private IEnumerator FadeOut(Portrait portrait, bool fast) {
        portrait.Action = PortraitAction.FadeOut;
        portrait.ActionProgress = 0;
        StartCoroutine(FakeProgress(portrait, fast));

        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.FadeOut(portraitIndex, fast));
        }
    }

    private IEnumerator Jump(Portrait portrait, bool fast) {
        portrait.Action = PortraitAction.Jump;
        portrait.ActionProgress = 0;
        StartCoroutine(FakeProgress(portrait, fast));

        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.Jump(portraitIndex, fast));
        }
    }

    private IEnumerator Move(Portrait portrait, PortraitPosition to, bool fast) {
        portrait.Action = PortraitAction.Move;
        portrait.ActionProgress = 0;
        StartCoroutine(FakeProgress(portrait, fast));

        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.Move(portraitIndex, to, fast));
        }

        // Position is updated only after the controller's move completes, so it holds the old
        // position during the animation.
        portrait.Position = to;
    }

    private IEnumerator Shake(Portrait portrait, bool fast) {
        portrait.Action = PortraitAction.Shake;
        portrait.ActionProgress = 0;
        StartCoroutine(FakeProgress(portrait, fast));

        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.Shake(portraitIndex, fast));
        }
    }

    private IEnumerator Speak(Portrait portrait) {
        if (PortraitControllerCollection) {
            int portraitIndex = portrait.PortraitIndex;
            yield return StartCoroutine(PortraitControllerCollection.Speak(portraitIndex));
        }

        yield return new WaitForEndOfFrame();
    }
}
