/// <summary>
/// Callback with no arguments for a user notification.
/// </summary>
public delegate void UserNotificationCallback();
