/*
 * DecorationBase adds a byte scale to a world entity, and DecorationStaticBase builds static
 * decoration definitions. Create makes a DecorationStatic with ScriptableObject.CreateInstance and
 * fills it through fromJson, and getType reports DECORATION. Both JSON overrides only defer to the
 * base class, so scale is neither read from nor written to JSON here.
 */
namespace Game.Shared
{
using UnityEngine;
using javax.json;

public class DecorationBase : WorldEntity
{
	protected const string SCALE_KEY = "scale";
	
	protected byte scale;
	
	protected DecorationBase()
	{
	}
	
	public DecorationBase( int dataFormat, JsonObject json, int islandID ) : base( dataFormat, json, islandID )
	{
	}

	public DecorationBase( int databaseId, int instanceID ) : base( databaseId, instanceID )
	{
	}
	
	protected override JsonObjectBuilder toJsonObjectBuilder()
	{
		JsonObjectBuilder r = base.toJsonObjectBuilder();
		return r;
	}
	
	public byte getScale()
	{
		return this.scale;
	}
	
	public void setScale( byte newScale )
	{
		this.scale = newScale;
	}
}

public abstract class DecorationStaticBase : WorldEntityStatic
{
	protected DecorationStaticBase()
	{
	}
	
	public static DecorationStatic Create( int dataFormat, JsonObject obj )
	{
		DecorationStatic res = ScriptableObject.CreateInstance<DecorationStatic>();
		res.fromJson(dataFormat, obj);
		return res;
	}
	
	public override void fromJson( int dataFormat, JsonObject obj )
	{
		base.fromJson( dataFormat, obj );
	}
	
	protected override JsonObjectBuilder toJsonObjectBuilder()
	{
		JsonObjectBuilder r = base.toJsonObjectBuilder();
		return r;
	}
	
	public override EntityType getType()
	{
		return EntityType.DECORATION;
	}
}
}
