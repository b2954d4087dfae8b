/*
 * Client token box; both constructors only forward to the shared base.
 */
using Game.Shared;
using javax.json;
using MailSystem.Shared;

namespace MailSystem
{
	public class TokenBox : TokenBoxBase
	{
		public TokenBox()
		{
		}

		public TokenBox (int dataFormat, JsonObject json) : base(dataFormat, json) {}
	}
}
