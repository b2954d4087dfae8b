/*
 * Holds one piece of admin text in five fixed languages, along with a numeric id and a category
 * stored as an int. It loads from JSON keyed by language code, leaving any missing field at its
 * default, and writes every field back out. getText chooses a language by case-insensitive code
 * and falls back to English. convertCategory maps a category name to its Type value.
 */
namespace MasterTextSystem.Shared
{

	using GameServerStateBase = Game.Shared.GameServerStateBase;
	using javax.json;

	public class MasterTextItemBase
	{
		/// <summary>
		/// The numbers are the int category values stored in the type field and exposed as
		/// Category.
		/// </summary>
		public enum Type
		{
			OTHER = 0,
			NEWS = 1,
			ADMIN_MAIL_SUBJECT = 2,
			ADMIN_MAIL_MESSAGE = 3
		}

		// Language keys
		private const string EN_KEY = "en";
		private const string DE_KEY = "de";
		private const string ES_KEY = "es";
		private const string FR_KEY = "fr";
		private const string IT_KEY = "it";
		// Some other messages needs this to differentiate between other fields
		private const string TYPE_KEY = "type";

		private const string ID_KEY = "id";

		private int id = 0;
		private int type;
		private string english;
		private string deutsch;
		private string espanol;
		private string francais;
		private string italiano;

		public MasterTextItemBase()
		{
		}

		/// <summary>
		/// A single text fills all five languages, so any language lookup returns it.
		/// </summary>
		public MasterTextItemBase(int type, string en) : this(type, en, en, en, en, en)
		{
		}

		public MasterTextItemBase(int type, string en, string de, string es, string fr, string it)
		{
			this.type = type;
			english = en;
			deutsch = de;
			espanol = es;
			francais = fr;
			italiano = it;
		}

		public MasterTextItemBase(int id, int type, string en, string de, string es, string fr, string it) : this(type, en, de, es, fr, it)
		{
			this.id = id;
		}

		/// <summary>
		/// Absent keys leave fields at their defaults: id and type 0, texts null.
		/// </summary>
		public MasterTextItemBase(JsonObject json)
		{
			if (json.containsKey(ID_KEY))
			{
				this.id = json.getInt(ID_KEY);
			}
			if (json.containsKey(TYPE_KEY))
			{
				this.type = json.getInt(TYPE_KEY);
			}
			if (json.containsKey(EN_KEY))
			{
				this.english = json.getString(EN_KEY);
			}
			if (json.containsKey(DE_KEY))
			{
				this.deutsch = json.getString(DE_KEY);
			}
			if (json.containsKey(ES_KEY))
			{
				this.espanol = json.getString(ES_KEY);
			}
			if (json.containsKey(FR_KEY))
			{
				this.francais = json.getString(FR_KEY);
			}
			if (json.containsKey(IT_KEY))
			{
				this.italiano = json.getString(IT_KEY);
			}
		}

		/// <summary>
		///*************************************************************          </summary>
		/// <returns>   the id </returns>

		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		/// <summary>
		///*************************************************************          </summary>
		/// <returns>   the type </returns>

		public int Category
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}

		///*************************************************************          
		/// <returns>   the EN </returns>

		public string EN
		{
			get
			{
				return this.english;
			}
			set
			{
				this.english = value;
			}
		}

		///*************************************************************          
		/// <returns>   the DE </returns>

		public string DE
		{
			get
			{
				return this.deutsch;
			}
			set
			{
				this.deutsch = value;
			}
		}

		///*************************************************************          
		/// <returns>   the ES </returns>

		public string ES
		{
			get
			{
				return this.espanol;
			}
			set
			{
				this.espanol = value;
			}
		}

		///*************************************************************          
		/// <returns>   the FR </returns>

		public string FR
		{
			get
			{
				return this.francais;
			}
			set
			{
				this.francais = value;
			}
		}

		///*************************************************************          
		/// <returns>   the IT </returns>

		public string IT
		{
			get
			{
				return this.italiano;
			}
			set
			{
				this.italiano = value;
			}
		}

		/// <summary>
		///*************************************************************          </summary>
		/// <returns> json String </returns>
		public JsonObject toJson()
		{
			JsonObjectBuilder json = Game.Shared.GameServerStateBase.getJsonFactory().createObjectBuilder();
				json.add(ID_KEY, id);
				json.add(TYPE_KEY, type);
				json.add(EN_KEY, english);
				json.add(DE_KEY, deutsch);
				json.add(ES_KEY, espanol);
				json.add(FR_KEY, francais);
				json.add(IT_KEY, italiano);
			return json.build();
		}

		/// <summary>
		/// Example: "fr" or "FR" returns FR; null, "en" or an unknown code such as "pt" returns EN.
		/// </summary>
		public string getText(string language)
		{
			if (language != null)
			{
				if (language.ToUpper() == "DE")
				{
					return DE;
				}
				else if (language.ToUpper() == "ES")
				{
					return ES;
				}
				else if (language.ToUpper() == "FR")
				{
					return FR;
				}
				else if (language.ToUpper() == "IT")
				{
					return IT;
				}
			}
			// Default to EN
			return EN;
		}

		/// <summary>
		/// Matches the exact enum member name, so "NEWS" maps to 1 but "news", "OTHER" and unknown
		/// names map to 0; category must not be null.
		/// </summary>
		public static int convertCategory(string category)
		{
			if (category.CompareTo(MasterTextItemBase.Type.NEWS.ToString()) == 0)
			{
				return (int) Type.NEWS;
			}
			else if (category.CompareTo(MasterTextItemBase.Type.ADMIN_MAIL_SUBJECT.ToString()) == 0)
			{
				return (int) Type.ADMIN_MAIL_SUBJECT;
			}
			else if (category.CompareTo(MasterTextItemBase.Type.ADMIN_MAIL_MESSAGE.ToString()) == 0)
			{
				return (int) Type.ADMIN_MAIL_MESSAGE;
			}
			return (int) Type.OTHER;
		}

	}

}
