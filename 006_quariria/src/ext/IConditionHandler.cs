/*
 * Takes SQL containing conditions and returns the text with them replaced.
 */
namespace quariria.ext
{
	public interface IConditionHandler
	{
		string ReplaceConditions(string sqlWithConditions);
	}
}
