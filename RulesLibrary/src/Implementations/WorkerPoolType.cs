namespace RulesLibrary.Implementations
{
	/// <summary>
	/// The four types of workers
	/// </summary>
	public enum WorkerPoolType
	{
		/// <summary>
		/// Numbered 0 to 3 in declared order; reordering renumbers them.
		/// </summary>
		Ready, Busy, Idle, Inactive
	}
}
