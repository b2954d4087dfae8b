namespace sys
{
	// creates a singleton on the first call to ref()
	// different from Singleton.cs in that it is completely lazy on creation.
	public class SingletonStatic<T> where T : SingletonStatic<T>, new() 
	{
		
		protected static T _instance = null;
		
		public static void KillSingleton()
		{
			_instance.KillStatics();
			_instance = null;
		}
		
		/// <summary>
		/// Creates on first use. After KillSingleton, the next call builds a fresh instance and
		/// reruns InitStatics.
		/// </summary>
		public static T Ref()
		{
			if (_instance == null)
			{
				_instance = new T();
				_instance.InitStatics();
			}
			
			return _instance;
		}

		//-----------------------------------------------
		//-- abstract interface for derived singletons
		//-----------------------------------------------
				
		virtual public void InitStatics() {}
		
		virtual public void KillStatics() {}
		
	};

}
