/*
 * A serializable name and value pair for one user variable.
 */
using System;

[Serializable]
public class UserVariable
{
    public string Name;
    public string Value;
}
