/*
 * Holds coupon offers, timestamps and tokens in three SortedDictionaries keyed by each item's
 * database ID, together with a coupons version number. The JSON constructor fills them from a
 * saved object, and toJson writes them back under the same keys, always tagged as data format 1.
 * The getters hand out the live dictionaries, so a caller that changes them changes this list. The
 * add and remove methods edit the dictionaries in place, and getValidToasts filters the offers in
 * ascending ID order.
 */
namespace Game.Shared
{
public class CouponList
{
	public const string COUPON_VERSION_KEY = "couponsVersionId";
	public const string COUPONS_KEY = "coupons";
	public const string TIMESTAMPS_KEY = "timestamps";
	public const string TOKENS_KEY = "tokens";
	public const string DATA_FORMAT_KEY = "dataFormat";
	
	protected int couponsVersionId;
	/// <summary>
	/// All three dictionaries are keyed by getDatabaseID(), so iteration and serialized order both
	/// run by ascending ID.
	/// </summary>
	protected System.Collections.Generic.SortedDictionary<int, Offer> coupons;
	protected System.Collections.Generic.SortedDictionary<int,TimeStampStatic> timeStamps;
	protected System.Collections.Generic.SortedDictionary<int,TokenStatic> tokens;

	public CouponList()
	{
		this.coupons = new System.Collections.Generic.SortedDictionary<int, Offer>();
		this.timeStamps = new System.Collections.Generic.SortedDictionary<int,TimeStampStatic>();
		this.tokens = new System.Collections.Generic.SortedDictionary<int,TokenStatic>();
	}

	/// <summary>
	/// A dataFormat stored in the JSON wins over the argument and is passed on to every element
	/// parser. couponsVersionId and coupons are read without a presence check, while timestamps and
	/// tokens are optional and fall back to empty dictionaries.
	/// </summary>
	public CouponList(int dataFormat, javax.json.JsonObject json)
	{
		if (json.containsKey(DATA_FORMAT_KEY))
		{
			dataFormat = json.getInt(DATA_FORMAT_KEY);
		}
		
		this.couponsVersionId = json.getInt(COUPON_VERSION_KEY);
		
		this.coupons = Offer.jsonArrayToDict(dataFormat, json.getJsonArray(COUPONS_KEY));
		
		this.timeStamps = new System.Collections.Generic.SortedDictionary<int, TimeStampStatic>();
		if(json.containsKey(TIMESTAMPS_KEY))
		{
			var tsJA = json.getJsonArray(TIMESTAMPS_KEY);
			for(int i = 0; i < tsJA.size(); i++)
			{
				var ts = TimeStampStaticBase.Create(dataFormat, tsJA.getJsonObject(i));
				// Dictionary Add throws on a repeated database ID, so a duplicate entry in the
				// array stops loading.
				this.timeStamps.Add(ts.getDatabaseID(), ts);
			}
		}
		
		this.tokens = new System.Collections.Generic.SortedDictionary<int, TokenStatic>();
		if(json.containsKey(TOKENS_KEY))
		{
			var tokenJA = json.getJsonArray(TOKENS_KEY);
			for(int i = 0; i < tokenJA.size(); i++)
			{
				var token = TokenStaticBase.Create(dataFormat, tokenJA.getJsonObject(i));
				this.tokens.Add(token.getDatabaseID(), token);
			}
		}
	}
	public javax.json.JsonObjectBuilder toJson()
	{
		javax.json.JsonObjectBuilder res = GameServerStateBase.getJsonFactory().createObjectBuilder();
		// Format 1 is written whatever format the data was read with, so a reload of this output
		// parses every element as format 1.
		res.add(DATA_FORMAT_KEY, 1);
		res.add(COUPON_VERSION_KEY, this.couponsVersionId);
		res.add(COUPONS_KEY, Offer.dictToJsonArray(this.coupons));
		// These arrays are left out only when a setter has replaced the dictionary with null; an
		// empty dictionary still writes an empty array.
		if(this.timeStamps != null)
		{
			javax.json.JsonArrayBuilder tsJSA = GameServerStateBase.getJsonFactory().createArrayBuilder();
			foreach(TimeStampStatic ts in this.timeStamps.Values)
			{
				tsJSA.add(ts.toJson());
			}
			res.add(TIMESTAMPS_KEY, tsJSA);
		}
		if(this.tokens != null)
		{
			javax.json.JsonArrayBuilder tokenJSA = GameServerStateBase.getJsonFactory().createArrayBuilder();
			foreach(TokenStatic ts in this.tokens.Values)
			{
				tokenJSA.add(ts.toJson());
			}
			res.add(TOKENS_KEY, tokenJSA);
		}
		return res;
	}
	
	/// <summary>
	/// Returns the stored dictionary itself, not a copy, so edits by the caller show up in toJson.
	/// </summary>
	public System.Collections.Generic.SortedDictionary<int, Offer> getCoupons()
	{
		return this.coupons;
	}
	public System.Collections.Generic.SortedDictionary<int, TimeStampStatic> getTimeStamps()
	{
		return this.timeStamps;
	}
	public System.Collections.Generic.SortedDictionary<int, TokenStatic> getTokens()
	{
		return this.tokens;
	}
	public int getCouponsVersionId()
	{
		return this.couponsVersionId;
	}
	public void setCouponsVersionId(int couponsVersionId)
	{
		this.couponsVersionId = couponsVersionId;
	}
	public void setTimestamps(System.Collections.Generic.SortedDictionary<int, TimeStampStatic> timestamps)
	{
		this.timeStamps = timestamps;
	}
	public void setTokens(System.Collections.Generic.SortedDictionary<int, TokenStatic> tokens)
	{
		this.tokens = tokens;
	}
	/// <summary>
	/// Replaces the whole offer set and the version number together.
	/// </summary>
	public void setCoupons(int newCouponVersionId, System.Collections.Generic.SortedDictionary<int, Offer> coupons)
	{
		this.couponsVersionId = newCouponVersionId;
		this.coupons = coupons;
	}
	public void addCoupon(int newCouponVersionId, Offer coupon)
	{
		// Throws, like the constructor, when an offer with the same ID is already present.
		this.coupons.Add(coupon.getDatabaseID(), coupon);
	}
	public void removeCoupon(int couponId)
	{
		// An ID that is not present is ignored rather than treated as an error.
		if(this.coupons.ContainsKey(couponId))
		{
			this.coupons.Remove(couponId);
		}
		//no need to increase versionid.
	}
	public void addTimeStamp(TimeStampStatic timeStamp)
	{
		this.timeStamps.Add(timeStamp.getDatabaseID(), timeStamp);
	}
	public void removeTimeStamp(int timeStampId)
	{
		if(this.timeStamps.ContainsKey(timeStampId))
		{
			this.timeStamps.Remove(timeStampId);
		}
		//no need to increase versionid.
	}
	public void addToken(TokenStatic token)
	{
		this.tokens.Add(token.getDatabaseID(), token);
	}
	public void removeToken(int tokenId)
	{
		if(this.tokens.ContainsKey(tokenId))
		{
			this.tokens.Remove(tokenId);
		}
	}
	/// <summary>
	/// Collects the offers whose canShowToast flag is set, in ascending ID order; returns an empty
	/// list when none qualify.
	/// </summary>
	public System.Collections.Generic.List<Offer> getValidToasts()
	{
		System.Collections.Generic.List<Offer> toasts = new System.Collections.Generic.List<Offer>();
		foreach(int id in this.coupons.Keys)
		{
			Offer cur = this.coupons [id];
			if(cur.canShowToast)
			{
				toasts.Add(cur);
			}
		}
		return toasts;
	}
}
}
