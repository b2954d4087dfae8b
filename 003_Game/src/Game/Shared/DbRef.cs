/*
 * Refers to static game data by integer ID and resolves the object on first use. DbRef<T>
 * serializes only the id, while the Object getter fetches the instance through the subclass's
 * getRuntimeData and caches it until the id changes. Each subclass binds one data type to a
 * GameServerState lookup and clones by copying the id, so the clone resolves its own instance.
 * NullId marks an empty reference: 0 by default and -1 for islands.
 */
namespace Game.Shared
{
using UnityEngine;

public abstract class DbRefBase
{
	public abstract int Id { get; set; }

	public abstract int NullId { get; }

	public abstract DbRefBase clone();
}

[System.Serializable]
public abstract class DbRef<T> : DbRefBase where T : ScriptableObject, DatabaseIDHolder, new()
{
	/// <summary>
	/// Only the id is serialized by Unity; obj is a runtime cache that starts empty after loading.
	/// </summary>
	[SerializeField]
	private int id;
	private T obj;

	public abstract T getRuntimeData(int id);

	public DbRef()
	{
		this.id = NullId;
		this.obj = null;
	}

	public DbRef(int id)
	{
		// NullId is virtual and resolves to the subclass override even inside this constructor, so
		// an IslandStaticDbRef starts at -1 before the Id setter runs.
		this.id = NullId;
		this.obj = null;
		this.Id = id;
	}

	public DbRef(T obj)
	{
		this.id = NullId;
		this.obj = null;
		this.Object = obj;
	}
	
	public override int Id
	{
		get
		{
			return this.id;
		}
		set
		{
			// A changed id drops the cached object, so the next Object read looks it up again;
			// setting the same id keeps the cache.
			if(this.id != value)
			{
				this.obj = null;
			}
			this.id = value;
		}
	}

	public T grossGetObject()
	{
		return this.Object;
	}

	[Sirenix.OdinInspector.ShowInInspector]
	public T Object
	{
		get
		{
			// Looks up the object only when the id is not NullId and nothing is cached. A lookup
			// that returns null is tried again on the next read.
			if(this.id != this.NullId && this.obj == null)
			{
				this.obj = this.getRuntimeData(this.id);
			}
			return this.obj;
		}
		set
		{
			this.obj = value;
			// Assigning null resets the id to NullId; otherwise the id is taken from the object's
			// database ID.
			if(this.obj == null)
			{
				this.id = this.NullId;
			}
			else
			{
				this.id = this.obj.getDatabaseID();
			}
		}
	}

	public bool IsNull
	{
		get
		{
			// Reading Object here can trigger the lookup, so an id that is not NullId but whose
			// data is missing also counts as null.
			return this.id == this.NullId || object.ReferenceEquals(this.Object, null);
		}
	}

	public override int NullId
	{
		get
		{
			return 0;
		}
	}
	
}

[System.Serializable]
public class EntityStaticDbRef : DbRef<EntityStatic>
{
	public EntityStaticDbRef() : base()
	{
	}
	
	public EntityStaticDbRef(int id) : base(id)
	{
	}
	
	public EntityStaticDbRef(EntityStatic obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new EntityStaticDbRef(this.Id);
	}

	public override EntityStatic getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().getItemByID(id);
	}
}

[System.Serializable]
public class StructureStaticDbRef : DbRef<StructureStatic>
{
	public StructureStaticDbRef() : base()
	{
	}
	
	public StructureStaticDbRef(int id) : base(id)
	{
	}
	
	public StructureStaticDbRef(StructureStatic obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new StructureStaticDbRef(this.Id);
	}
	
	public override StructureStatic getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().structure(id);
	}
}

[System.Serializable]
public class MonsterStaticDbRef : DbRef<MonsterStatic>
{
	public MonsterStaticDbRef() : base()
	{
	}
	
	public MonsterStaticDbRef(int id) : base(id)
	{
	}
	
	public MonsterStaticDbRef(MonsterStatic obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new MonsterStaticDbRef(this.Id);
	}
	
	public override MonsterStatic getRuntimeData(int id)
	{
		// The cast throws InvalidCastException when getItemByID returns an item that is not a
		// MonsterStatic.
		return (MonsterStatic)GameServerState.Instance.getStaticData().getItemByID(id);
	}
}

[System.Serializable]
public class RecipeStaticDbRef : DbRef<RecipeStatic>
{
	public RecipeStaticDbRef() : base()
	{
	}
	
	public RecipeStaticDbRef(int id) : base(id)
	{
	}
	
	public RecipeStaticDbRef(RecipeStatic obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new RecipeStaticDbRef(this.Id);
	}
	
	public override RecipeStatic getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().recipe(id);
	}
}

[System.Serializable]
public class TimeStampStaticDbRef : DbRef<TimeStampStatic>
{
	public TimeStampStaticDbRef() : base()
	{
	}
	
	public TimeStampStaticDbRef(int id) : base(id)
	{
	}
	
	public TimeStampStaticDbRef(TimeStampStatic obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new TimeStampStaticDbRef(this.Id);
	}
	
	public override TimeStampStatic getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().timeStamp(id);
	}
}

[System.Serializable]
public class TokenStaticDbRef : DbRef<TokenStatic>
{
	public TokenStaticDbRef() : base()
	{
	}
	
	public TokenStaticDbRef(int id) : base(id)
	{
	}
	
	public TokenStaticDbRef(TokenStatic obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new TokenStaticDbRef(this.Id);
	}
	
	public override TokenStatic getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().token(id);
	}
}

[System.Serializable]
public class XPTableDbRef : DbRef<XPTable>
{
	public XPTableDbRef() : base()
	{
	}
	
	public XPTableDbRef(int id) : base(id)
	{
	}
	
	public XPTableDbRef(XPTable obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new XPTableDbRef(this.Id);
	}
	
	public override XPTable getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().xpTable(id);
	}
}

[System.Serializable]
public class MonsterGeneDbRef : DbRef<MonsterGene>
{
	public MonsterGeneDbRef() : base()
	{
	}
	
	public MonsterGeneDbRef(int id) : base(id)
	{
	}
	
	public MonsterGeneDbRef(MonsterGene obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new MonsterGeneDbRef(this.Id);
	}
	
	public override MonsterGene getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().gene(id);
	}
}

[System.Serializable]
public class IslandStaticDbRef : DbRef<IslandStatic>
{
	public IslandStaticDbRef() : base()
	{
	}
	
	public IslandStaticDbRef(int id) : base(id)
	{
	}
	
	public IslandStaticDbRef(IslandStatic obj) : base(obj)
	{
	}
	
	/// <summary>
	/// Islands use -1 as the empty marker, so an id of 0 is looked up as a real island.
	/// </summary>
	public override int NullId
	{
		get
		{
			return -1;
		}
	}
	
	public override DbRefBase clone()
	{
		return new IslandStaticDbRef(this.Id);
	}
	
	public override IslandStatic getRuntimeData(int id)
	{
		return GameServerState.Instance.getStaticData().island(id);
	}
}

[System.Serializable]
public class OfferDbRef : DbRef<Offer>
{
	public OfferDbRef() : base()
	{
	}
	
	public OfferDbRef(int id) : base(id)
	{
	}
	
	public OfferDbRef(Offer obj) : base(obj)
	{
	}
	
	public override DbRefBase clone()
	{
		return new OfferDbRef(this.Id);
	}
	
	/// <summary>
	/// Offers resolve through GameServerState's coupon lookup rather than from static data.
	/// </summary>
	public override Offer getRuntimeData(int id)
	{
		return GameServerState.Instance.getCoupon(id);
	}
}
}
