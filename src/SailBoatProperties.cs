/*
 * Applies boat options by enabling named children, and swaps individual material slots on the
 * renderers listed in materialPathList.
 */
using UnityEngine;

public class SailBoatProperties : MonoBehaviour, IStringProperties {
    public MaterialPath[] materialPathList;

    public void SetOption(string optionName) {
        GameObject go = WorldTool.FindGameObjectInChildren(gameObject, optionName);
        if (go != null) {
            go.SetActive(true);
        }
    }
	
    public void SetMaterial(int idx, string materialName) {
        Material mat = Resources.Load<Material>("Materials/" + materialName);
        if (mat == null) {
            throw new System.Exception("cannot find material " + materialName);
        }

        // idx selects a MaterialPath entry, whose own idx picks the slot; Renderer.materials
        // returns a copy, so the array is changed and assigned back.
        MaterialPath mp=this.materialPathList[idx];
        Renderer rend=mp.gameObject.GetComponent<Renderer>();
        Material[] mats=rend.materials;
        mats[mp.idx]=mat;
        rend.materials=mats;
    }
    
}
