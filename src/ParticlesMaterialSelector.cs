/*
 * Swaps this object's renderer material for the list entry whose name matches the given one.
 */
using UnityEngine;

public class ParticlesMaterialSelector : MonoBehaviour
{
	public ParticleItem[] particleItemList;

	public void SetParticleMaterial(string name)
	{
		foreach(ParticleItem current in particleItemList)
		{
			// The loop has no break, so with duplicate names the last match wins; no match leaves
			// the material unchanged.
			if(current.name.Equals(name))
			{
				gameObject.renderer.material = current.particleMaterial;
			}
		}

	}

	[System.Serializable]
	public class ParticleItem
	{
		public string name;
		public Material particleMaterial;
	}
}
