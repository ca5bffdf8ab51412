/// <summary>
/// Stages of a queued operation, from not started through to complete.
/// </summary>
public enum EQueuedOperationStage
{
	NOT_STARTED,
	IN_PROGRESS,
	COMPLETE
}
