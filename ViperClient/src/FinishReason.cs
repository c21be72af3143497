namespace ViperClient.SearchManagement
{
	/// <summary>
	/// How a search ended.
	/// </summary>
	public enum FinishReason
	{
		Completed,
		Stopped,
		ServerDropped
	}
}
