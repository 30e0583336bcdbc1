namespace FenviVo.Net
{
	/// <summary>
	/// Told by a communication handler when its connection is gone.
	/// </summary>
	public interface ICommHandlerOwner
	{
		void RemoveFromList(CommHandler handler);
	}
}
