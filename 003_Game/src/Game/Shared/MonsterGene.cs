/*
 * Static gene definition that adds nothing to EntityStatic's JSON loading; instances come from
 * Create, which builds a ScriptableObject and fills it from JSON.
 */
using UnityEngine;

namespace Game.Shared
{
	using javax.json;

	public class MonsterGene : EntityStatic
	{

		public MonsterGene()
	{}
		public static MonsterGene Create(int dataFormat,JsonObject obj)
		{
			MonsterGene gene = ScriptableObject.CreateInstance<MonsterGene>();
			gene.fromJson(dataFormat,obj);
			return gene;
		}
		
		public override void fromJson(int dataFormat,JsonObject obj)
		{
			base.fromJson(dataFormat,obj);
		}
	}
}
