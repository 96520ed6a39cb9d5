/*
 * Two-level task priority; Low is zero and therefore the default value.
 */
namespace Connecter.Model
{
	public enum TaskPriority
    {
        Low,
        High
    }
}
