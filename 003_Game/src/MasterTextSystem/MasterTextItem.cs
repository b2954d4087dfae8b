	/*
	 * Client text entry whose four constructors forward to the shared base: from JSON, or from a
	 * type with English text, or from a type with English, German, Spanish, French and Italian
	 * text, optionally with an explicit id.
	 */
	using javax.json;
	using MasterTextSystem.Shared;

	namespace MasterTextSystem
	{

	public class MasterTextItem : MasterTextItemBase
	{

		public MasterTextItem(JsonObject json) : base(json) {}
		public MasterTextItem(int type, string en) : base(type, en) {}
		public MasterTextItem(int type, string en, string de, string es, string fr, string it) : base(type, en, de, es, fr, it) {}
		public MasterTextItem(int id, int type, string en, string de, string es, string fr, string it) : base(id, type, en, de, es, fr, it) {}
	}
}
