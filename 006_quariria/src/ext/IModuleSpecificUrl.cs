/*
 * Read-only form name, definition, version and identifier for one module.
 */
namespace quariria.ext
{
	public interface IModuleSpecificUrl
	{
		string FormName { get; }
		string FormDefinition { get; }
		string FormVersion { get; }
		string FormIdentifier { get; }
	}
}
