/// <summary>
/// Callback shapes for online checks, save results, and loaded text with extra arguments.
/// </summary>
public delegate void OnInternetRequest(bool isOnline);
public delegate void OnSaveComplete(bool success);
public delegate void OnTextLoadComplete(string text, params object[] args);
