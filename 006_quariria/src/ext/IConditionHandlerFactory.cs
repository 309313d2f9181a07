/*
 * Internal factory pairing a ConditionModule with the handler it creates.
 */
namespace quariria.ext
{
	internal interface IConditionHandlerFactory
	{
		ConditionModule Module { get; }
		IConditionHandler GetConditionObject();
	}
}
