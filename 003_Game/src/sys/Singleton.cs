/*
 * Holds one shared instance of T. CreateSingleton creates it and runs InitStatics, and
 * KillSingleton runs KillStatics and clears it.
 */
namespace sys
{
	public class Singleton<T> where T : Singleton<T>, new() {

		protected static T _instance = null;
				
		// create the singleton.
		public static void CreateSingleton()
		{
			if (_instance == null)
			{
				_instance = new T();
				_instance.InitStatics();
			}
		}

		public static void KillSingleton()
		{
			_instance.KillStatics();
			_instance = null;
		}
		
		/// <summary>
		/// Returns null until CreateSingleton has run; Ptr returns the same field.
		/// </summary>
		public static T Ref()
		{
			return _instance;
		}
		
		public static T Ptr()
		{
			return _instance;
		}
		
		//-----------------------------------------------
		//-- abstract interface for derived singletons
		//-----------------------------------------------
				
		virtual public void InitStatics() {}
		
		virtual public void KillStatics() {}

	};
}
