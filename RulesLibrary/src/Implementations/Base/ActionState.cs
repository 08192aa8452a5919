/*
 * Tracks whether an action is active and its arguments; cancelling marks it inactive and replaces
 * the arguments.
 */
namespace RulesLibrary.Implementations.Base
{
    public class ActionState
    {
        public ActionStateValue Active { get; set; }
        public ActionArgs Parameters { get; set; }

        public void SoftCancel()
        {
            if (Active != ActionStateValue.Inactive)
                Cancel();
        }

        public void Cancel()
        {
            Active = ActionStateValue.Inactive;
            // Parameters becomes a new object whose Info has a null Name rather than becoming null
            // itself.
            Parameters = new ActionArgs { Info = new ActionInfo { Name = null } };
        }
    }
}
