/*
 * Wraps WeakReference so that Target is returned cast to T.
 */
using System;

namespace sys
{
	public class WeakPtr<T> : WeakReference
	{
		public WeakPtr(T o) : base(o)
		{
			
		}
		
		public T Target
		{
			get { return (T) base.Target; }
		}
	}
}
