/*
 * Wraps a decoded JSON value and converts it on demand with invariant-culture Convert, so a
 * double, a long or a numeric string all work; intValue turns 3.7 into 4.
 */
using System;
using System.Globalization;

namespace javax.json
{
	public class JsonNumber
	{
		protected object obj;
		
		public JsonNumber(object o)
		{
			obj = o;
		}
		
		public double doubleValue()
		{
			return Convert.ToDouble(obj, CultureInfo.InvariantCulture);
		}
	    
		public int intValue()
		{
			return Convert.ToInt32(obj, CultureInfo.InvariantCulture);
		}
		
		public long longValue()
		{
			return Convert.ToInt64(obj, CultureInfo.InvariantCulture);
		}
	}
}
