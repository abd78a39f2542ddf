/// <summary>
/// Two-argument form of EventNotification, which passes two separately typed values with each
/// event.
/// </summary>
public delegate void EventNotification<T, U>(T param1, U param2);
