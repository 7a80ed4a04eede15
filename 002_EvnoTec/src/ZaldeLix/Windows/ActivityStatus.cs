namespace EvnoTec.ZaldeLix.Windows
{
	/// <summary>Where an activity's work item stands.</summary>
	public enum ActivityStatus
	{
		Created,
		Running,
		Completed,
		Failed
	}
}
