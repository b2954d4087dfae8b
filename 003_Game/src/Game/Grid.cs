/*
 * Game-side grid types that only forward their constructor arguments to the shared bases.
 */
using Game.Shared;
using UnityEngine;
using Game.Shared.Command;

namespace Game
{
	public class Grid : GridBase
    {
		public Grid(string userId, int islandId, GridStatic data) : base(userId, islandId, data)
		{
		}
	}


	public class GridStatic : GridStaticBase
    {
		public GridStatic()
		{
        }
	}

}
