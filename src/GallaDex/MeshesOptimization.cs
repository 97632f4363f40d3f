/*
 * Merges the meshes of parent and its descendants into one mesh on parent, adding a MeshFilter and
 * MeshRenderer there if they are missing. Filters with no mesh or a disabled renderer are skipped,
 * and so is parent's own filter. Each other mesh is placed by its localToWorldMatrix, and its
 * GameObject is deactivated. The result takes the material of the first usable filter, which may
 * be parent's own.
 */
using UnityEngine;

namespace GallaDex
{
	public class MeshesOptimization : MonoBehaviour
	{
		public void Combine(GameObject parent, Vector3 parentPos)
		{
			MeshFilter filter = null;
			filter = parent.GetComponent<MeshFilter>();
			if (filter == null)
			{
				filter = parent.AddComponent<MeshFilter>();
			}
			MeshRenderer renderer = null;
			renderer = parent.GetComponent<MeshRenderer>();
			if (renderer == null)
			{
				renderer = parent.AddComponent<MeshRenderer>();
			}
			MeshFilter[] filters = parent.GetComponentsInChildren<MeshFilter>();
			CombineInstance[] combine = new CombineInstance[filters.Length];
			int count = 0;
			int j = -1;
			for (int i = 0; i < filters.Length; i++)
			{
				if (filters[i].sharedMesh == null)
				{
					continue;
				}
				if (!filters[i].GetComponent<Renderer>().enabled)
				{
					continue;
				}
				// get material index
				if (j == -1){
					j = i;
				}

				if (filters[i].Equals(filter))
				{
					continue;
				}
				combine[count].mesh = filters[i].sharedMesh;
				combine[count++].transform = filters[i].transform.localToWorldMatrix;
				filters[i].gameObject.SetActive(false);
			}
			System.Array.Resize(ref combine, count);
			filter.mesh.CombineMeshes(combine);
			filter.GetComponent<Renderer>().material = filters[j].GetComponent<Renderer>().material;
			// Moves this component's own transform, not parent's.
			transform.localPosition = parentPos;
			Debug.Log("Meshes combine done");
		}
	}
}
