/*
 * Declares the numeric response type codes and the response objects a server reply carries.
 * ResponseBase collects ResponseData items and serializes them into a JSON array builder. Each
 * subclass returns one of the ResponseID codes as its type and adds its own keys on top of the
 * base type and owner keys.
 */
using System.Collections.Generic;
using UnityEngine;
using javax.json;


namespace Game.Shared {
public class ResponseID
{
	/// <summary>
	/// Codes are grouped by range: account and session replies below 100, player-state replies from
	/// 100, static-data replies from 1000, admin replies from 2000.
	/// </summary>
	public const int RESPONSE_OK							= 1;
	public const int RESPONSE_ERROR							= 2;
	public const int RESPONSE_GENERIC						= 3;
	public const int RESPONSE_REQUIRE_AUTH					= 10;
	public const int RESPONSE_REQUIRE_UPDATE				= 11;
	public const int RESPONSE_REQUIRE_DLC					= 12;
	public const int RESPONSE_ACCOUNT_CREATED				= 13;
	public const int RESPONSE_ACCOUNT_LIST					= 14;
	public const int RESPONSE_DEVICE_LIST					= 15;
	public const int RESPONSE_LOGIN_SUCCESSFUL				= 16;
	public const int RESPONSE_ACCOUNT_DELETED				= 17;

	public const int RESPONSE_PLAYERSTATE					= 100;
	public const int RESPONSE_COMMANDS_ACCEPTED				= 101;
	public const int RESPONSE_COMMANDS_REJECTED				= 102;
	public const int RESPONSE_REQUEST_MAIL					= 103;
	public const int RESPONSE_CLOCK							= 104;
	public const int RESPONSE_NEW_MAIL						= 105;
	public const int RESPONSE_TAPJOY_REWARDS				= 106;

	public const int RESPONSE_STATICSTATE					= 1000;
	public const int RESPONSE_STATICSTATE_CONFIRMED			= 1001;
	public const int RESPONSE_DLC_SYNC						= 1002;
	public const int RESPONSE_COUPON_DATA					= 1003;
	public const int RESPONSE_QUANERO_DATA						= 1004;

	public const int RESPONSE_ADMIN_LOGIN_SUCCESSFUL		= 2000;
	public const int RESPONSE_ADMIN_FIND_ACCOUNTS			= 2001;
	public const int RESPONSE_ADMIN_PLAYER_NOTES			= 2002;
	public const int RESPONSE_ADMIN_SAVE_PRESET				= 2003;
	public const int RESPONSE_ADMIN_LOAD_PRESET				= 2004;
	public const int RESPONSE_ADMIN_REQUEST_PRESETS			= 2005;
}

/// <summary>
/// Keeps the responses in the order they were added, and toJson writes them in that order.
/// </summary>
public class ResponseBase
{
	private List<ResponseData> responses = new List<ResponseData>();

	public ResponseBase() { }

	public void addResponse( ResponseData response ) {
		this.responses.Add( response );
	}

	/// <summary>
	/// Wraps the ID and message in a ResponseError and queues it like any other response.
	/// </summary>
	public void addError( int errorId, string errorMsg ) {
		ResponseError response = new ResponseError();
		response.errorId = errorId;
		response.message = errorMsg;
		this.addResponse( response );
	}

   /// <summary>
   /// Returns the builder unbuilt, so an override or the caller can still add to it before build().
   /// </summary>
   public virtual JsonArrayBuilder toJson()
   {
		JsonArrayBuilder builder = GameServerStateBase.getJsonFactory().createArrayBuilder();
		foreach( ResponseData res in this.responses )
		{
			builder.add( res.toJson() );
		}
		return builder;
   }

}

/// <summary>
/// Base of every response: toJson always writes the type code, and fromJson reads only the owner
/// key when present.
/// </summary>
public abstract class ResponseData
{
	public const string RESPONSE_TYPE_KEY	= "type";
	public const string OWNER_KEY			= "owner";

	public int ownerHash;

	public ResponseData() { }

	public ResponseData( int ownerHash )
	{
		this.ownerHash = ownerHash;
	}

	public abstract int responseType();

	public virtual void fromJson( JsonObject jsonData )
	{
		if( jsonData.containsKey(OWNER_KEY) )
			this.ownerHash 		= jsonData.getInt( OWNER_KEY );
	}

	public virtual JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
		builder.add( RESPONSE_TYPE_KEY, this.responseType() );
		// An ownerHash of 0 means no owner, so the key is left out; reading JSON without the key
		// leaves the hash at 0.
		if( ownerHash != 0 )
			builder.add( OWNER_KEY, this.ownerHash );
		return builder;
	}
}

public class ResponseError : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_ERROR.
	/// </summary>
	public const int responseCode = 2;
	public const string RESPONSE_ERROR_ID_KEY = "errorId";
	public const string RESPONSE_ERROR_MSG_KEY = "errorMsg";

	public int errorId;
	public string message = string.Empty;

	public ResponseError() { }

	public override int responseType()
	{
		return ResponseError.responseCode;
	}

	public override void fromJson( JsonObject jsonData )
	{
		// Both errorId and errorMsg are read without a presence check.
		this.errorId = jsonData.getInt( RESPONSE_ERROR_ID_KEY );
		this.message = jsonData.getString( RESPONSE_ERROR_MSG_KEY );
	}

	public override JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = base.toJson();
		builder.add( RESPONSE_ERROR_ID_KEY, errorId );
		builder.add( RESPONSE_ERROR_MSG_KEY, message );
		return builder;
	}
}

public class ResponseCommandsAccepted : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_COMMANDS_ACCEPTED.
	/// </summary>
	public const int 	responseCode						= 101;
	public const string RESPONSE_COMMANDS_KEY				= "commands";
	public const string RESPONSE_SEQUENCE_KEY				= "index";

	public ServerCommandQueue commands;
	public int index = 0;

	public ResponseCommandsAccepted() { }

	public override int responseType()
	{
		return ResponseCommandsAccepted.responseCode;
	}

	public override void fromJson( JsonObject json ) {
		if( json.containsKey(RESPONSE_COMMANDS_KEY) ) {
			this.commands = new ServerCommandQueue( json.getJsonObject(RESPONSE_COMMANDS_KEY) );
		}
		if( json.containsKey(RESPONSE_SEQUENCE_KEY) ) {
			this.index = json.getInt( RESPONSE_SEQUENCE_KEY );
		}
	}

	public override JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = base.toJson();
		// commands must be set before serializing; fromJson leaves it null when the commands key
		// is absent.
		builder.add( RESPONSE_COMMANDS_KEY, commands.toJson() );
		// An index of 0 is not written, and fromJson defaults to 0 when the key is missing, so the
		// value survives a round trip.
		if( index != 0 )
			builder.add( RESPONSE_SEQUENCE_KEY, index );
		return builder;
	}

}

public class ResponsePlayerState : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_PLAYERSTATE.
	/// </summary>
	public const int 	responseCode						= 100;
	public const string RESPONSE_STATE_KEY					= "state";

	public JsonObject stateData;

	public ResponsePlayerState() { }

	public override int responseType()
	{
		return ResponsePlayerState.responseCode;
	}

	public override void fromJson( JsonObject json )
	{
		if( json.containsKey(RESPONSE_STATE_KEY) )
			this.stateData = json.getJsonObject( RESPONSE_STATE_KEY );
	}

	public override JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = base.toJson();
		// stateData is optional in both directions: left null when missing on read and omitted
		// when null on write.
		if( this.stateData != null )
			builder.add( RESPONSE_STATE_KEY, this.stateData );
		return builder;
	}

} 

public class ResponseRequireAuth : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_REQUIRE_AUTH.
	/// </summary>
	public const int     responseCode 						= 10;
	public const string  RESPONSE_MSG_KEY 					= "msg";

	public string message = string.Empty;

	public ResponseRequireAuth() { }

	public override int responseType()
	{
		return ResponseRequireAuth.responseCode;
	}

	public override void fromJson( JsonObject jsonData )
	{
		// msg is read without a containsKey check.
		this.message 		= jsonData.getString( RESPONSE_MSG_KEY );
	}

	public override JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = base.toJson();
		builder.add( RESPONSE_MSG_KEY, this.message );
		return builder;
	}
}

public class ResponseQUANEROData : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_QUANERO_DATA.
	/// </summary>
	public const int 	responseCode						= 1004;
	public const string SERVERTEXT_KEY						= "server_text";

	public Game.Shared.QUANERO.SOLVEDEXServerMasterText quanero;

	public ResponseQUANEROData() { }

	public override int responseType()
	{
		return ResponseQUANEROData.responseCode;
	}

	public override void fromJson( JsonObject jsonData )
	{
		if( jsonData.containsKey( SERVERTEXT_KEY ) )
		{
			this.quanero 			= new Game.Shared.QUANERO.SOLVEDEXServerMasterText(1,jsonData.getJsonObject( SERVERTEXT_KEY ) );
		}
	}

	public override JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = base.toJson();
		// quanero must be set before serializing; fromJson leaves it null when the key is absent.
		builder.add( SERVERTEXT_KEY, quanero.toJson() );
		return builder;
	}

}

public class ResponseCommandsRejected : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_COMMANDS_REJECTED.
	/// </summary>
	public const int     responseCode 						= 102;
	public const string  RESPONSE_MSG_KEY 					= "msg";

	public string message = string.Empty;

	public ResponseCommandsRejected() { }

	public override int responseType()
	{
		return ResponseCommandsRejected.responseCode;
	}

	public override void fromJson( JsonObject jsonData )
	{
		this.message 		= jsonData.getString( RESPONSE_MSG_KEY );
	}

	public override JsonObjectBuilder toJson()
	{
		JsonObjectBuilder builder = base.toJson();
		builder.add( RESPONSE_MSG_KEY, this.message );
		return builder;
	}
}

public class ResponseAccountDeleted : ResponseData
{
	/// <summary>
	/// Matches ResponseID.RESPONSE_ACCOUNT_DELETED; it has no fields of its own, so it serializes
	/// to just the type and, if set, the owner.
	/// </summary>
	public const int 	responseCode						= 17;

	public ResponseAccountDeleted() { }

	public override int responseType()
	{
		return ResponseAccountDeleted.responseCode;
	}
}

}
