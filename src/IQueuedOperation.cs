/// <summary>
/// Contract for an operation that can be started and reports its stage.
/// </summary>
public interface IQueuedOperation
{
	void StartOperation();
	
	EQueuedOperationStage operationStage{get; set;}
}
