/*
 * Client mailbox that reports how many mails it holds and the id of the last one.
 */
using System.Linq;
using Game.Shared;
using javax.json;
using MailSystem.Shared;

namespace MailSystem
{
	public class Mailbox : MailboxBase
	{
		public Mailbox() 
		{
		}

		public Mailbox (int dataFormat, JsonObject json) : base(dataFormat, json) {}
	
		public string getLastMailId()
		{
			string mailId = string.Empty;
			// Emptiness is checked on mailDictionary, but the id comes from the last entry of
			// mail.
			if( mailDictionary != null && mailDictionary.Count > 0)
				mailId = mail.Last().id;
			return mailId;
		}
	
		public int numMail()
		{
			return mailDictionary.Count;
		}
	}
}
