namespace Diagnostic.Common.Constants
{
	/// <summary>
	/// Used to denote the action to take when commenting or uncommenting lines of code.
	/// </summary>
	public enum CommentAction
	{
		/// <summary>
		/// Comment is 0, so an unset value means Comment.
		/// </summary>
		Comment = 0,
		Uncomment
	}
}
