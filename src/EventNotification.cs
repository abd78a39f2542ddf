/// <summary>
/// Single-argument form; the two-argument delegate shares this name by arity.
/// </summary>
public delegate void EventNotification<T>(T Item);

/// <summary>
/// Parameterless form, for events that carry no data.
/// </summary>
public delegate void EventNotification();
