/*
 * Client mail that exposes its message and subject, and reports an attachment whenever its
 * entities collection is not empty.
 */
using Game.Shared;
using MailSystem.Shared;
using javax.json;

namespace MailSystem
{
	public class Mail : MailBase
	{

		public Mail(int dataFormat, JsonObject json) : base(dataFormat, json) {}
	
	
	
		public string getMessage()
		{
			return message;
		}
	
		public string getSubject()
		{
			return subject;
		}
	
		public bool hasAttachment()
		{
			return entities.Count > 0;
		}
	}
}
