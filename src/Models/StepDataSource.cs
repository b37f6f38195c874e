/*
 * Immutable record pairing an integer Id with one string key/value pair.
 */
namespace IDEA.TestExecutive.Core.Models
{
    public record StepDataSource(int Id, KeyValuePair<String, String> Values);
}
