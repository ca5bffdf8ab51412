/// <summary>
/// Stages of an initialisation, from waiting to start to finished.
/// </summary>
public enum InitialisationState {
	WAITING_TO_START,
	INITIALISING,
	FINISHED
}
