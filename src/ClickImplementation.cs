/// <summary>
/// Parameterless, void-returning callback type used as a click handler.
/// </summary>
public delegate void ClickImplementation();
