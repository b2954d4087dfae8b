
/*
 * Plain holders with public fields: a world entity with an island id, three entity statics, and a
 * recipe, gene and world entity.
 */
namespace Game.Shared
{
	public class TeleportResults
	{
		public WorldEntity monster;
		public int islandId;
	}

	public class BreedResults
	{
		public EntityStatic monster1;
		public EntityStatic monster2;
		public EntityStatic result;
	}

	public class CaveResults
	{
		public RecipeStatic recipeStatic;
		public MonsterGene gene;
		public WorldEntity worldEntity;
	}
}
