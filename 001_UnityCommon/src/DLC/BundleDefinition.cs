/*
 * Pairs a bundle name with a list of Unity objects; the params constructor copies the given array
 * into a new list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DLC{
	public class BundleDefinition{
		public string name = string.Empty;
		public List<UnityEngine.Object> objects = new List<UnityEngine.Object>();
		
		public BundleDefinition(){}
		public BundleDefinition(string name)
		{
			this.name = name;
		}
		public BundleDefinition(string name, params UnityEngine.Object [] objects)
		{
			this.name = name;
			this.objects = new List<UnityEngine.Object>(objects);
		}
	}
	
}
