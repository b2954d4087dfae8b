

	/*
	 * Integer x/y pair read through getters; its private constructor allows construction only
	 * inside Position.
	 */
	namespace Game.Shared
	{

		public class Position
		{
			protected int x, y;


			private Position(int x, int y)
			{
				this.x= x;
				this.y= y;
			}

			public int getX()
			{
				return x;
			}

			public int getY()
			{
				return y;
			}
		}
	}
