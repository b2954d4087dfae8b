namespace Game.Shared.Command
{
	/// <summary>
	/// Result codes of a friend visit, carried in ResponseVisitFriend's result. A reply without a
	/// result is SUCCESS.
	/// </summary>
	public static class VisitResult
	{
		public const int SUCCESS = 0;
		public const int INVALID_ID = 1;
		public const int OLD_VERSION = 2;
		public const int NO_PASS_ID = 3;
	}
}
