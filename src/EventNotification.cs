/// <summary>
/// Single-argument form; the two-argument delegate shares this name by arity.
/// </summary>
public delegate void EventNotification<T>(T Item);
