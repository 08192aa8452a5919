/*
 * States of an action; Busy is first, so it is the default.
 */
namespace RulesLibrary.Implementations.Base
{
	public enum ActionStateValue
	{
		Busy,

		Active,

		Inactive,

		ActionTaken
	}
}
