/*
 * At start, sets _Coverage to 0 on the shared material at slot index.
 */
using UnityEngine;

public class MaterialReset : MonoBehaviour {

	public int index = 0;

	void Start () {
		gameObject.renderer.sharedMaterials[index].SetFloat("_Coverage", 0);
	}

	void Update () {
	}
}
