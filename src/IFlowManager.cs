/*
 * Contract for looking up flow data as JSON by its id.
 */
using UnityEngine;
using LitJson;

public interface IFlowManager
{
	JsonData FindFlowData( string flowId );
}
