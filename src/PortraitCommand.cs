/*
 * Carries one parsed portrait instruction as plain data; Do passes the whole command to the
 * handler's DoPortraitCommand and returns the coroutine that method gives.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class PortraitCommand : DialogCommand {
    public string Name;
    public PortraitAction Action;
    public bool IsAppear;
    public bool IsDisappear;
    public bool Speak;
    public bool Fast;
    public PortraitPosition From;
    /// <summary>
    /// To is the target position; From is filled only when a second position word moved the first
    /// one out of To.
    /// </summary>
    public PortraitPosition To;
    public string Pose;
    public string Mood;
    public List<string> EquipList = new List<string>();
    public List<string> UnequipList = new List<string>();
    public bool IsPlayer;

    public override IEnumerator Do(IDialogCommandHandler handler) {
        return handler.DoPortraitCommand(this);
    }
}
