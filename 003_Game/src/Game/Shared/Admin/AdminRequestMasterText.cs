using Game.Shared;
using Game.Shared.Command;
using javax.json;
namespace Game.Shared.Admin
{
	public class AdminRequestMasterText
	{
#if SERVER
        public const string ADMIN_REQUEST_MASTER_TEXT = "admin_master_text";
#else
		public const string ADMIN_REQUEST_MASTER_TEXT = "master_text";
#endif
        public AdminRequestMasterText()
        {

        }
        public AdminRequestMasterText(JsonObject json)
        {

        }

        public JsonObject toJson()
        {
            JsonObjectBuilder container = GameServerStateBase.getJsonFactory().createObjectBuilder();
            return container.build();
        }
	}
}
